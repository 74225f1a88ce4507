/*
 * Rule weights with explicit, increasing values: 0, 1, 2, 5, 7 and 13.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public enum ImpactWeight
{
    Negligible = 0,
    Minor = 1,
    Low = 2,
    Moderate = 5,
    High = 7,
    Critical = 13
}

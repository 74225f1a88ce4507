/*
 * Compliance severity from Optimal (0) up to High (2).
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum ComplianceSeverity
{
    Optimal,
    Moderate,
    High
}

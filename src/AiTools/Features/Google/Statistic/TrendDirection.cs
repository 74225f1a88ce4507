/*
 * Two trend directions numbered from one, so the default value zero matches neither.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public enum TrendDirection
{
    Increasing = 1,
    Decreasing = 2
}

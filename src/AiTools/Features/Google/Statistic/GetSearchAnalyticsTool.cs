/*
 * Defines metric choices numbered from one and period lengths numbered from zero for search
 * analytics queries. A default MetricType of zero therefore matches no named value.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public enum MetricType
{
    Clicks = 1,
    Impressions = 2,
    CTR = 3,
    AveragePosition = 4
}

public enum PeriodLength
{
    Period7Days = 0,
    Period14Days = 1,
    Period28Days = 2,
    Period6Weeks = 3,
    Period12Weeks = 4,
    Period6Months = 5
}

/*
 * Maps a period length to its Search Console grouping: six and twelve weeks group weekly, six
 * months groups monthly, and every other length falls back to daily.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

internal static class PeriodLengthExtensions
{
    public static GscPeriodType GetPeriodType(this PeriodLength period)
    {
        return period switch
        {
            PeriodLength.Period6Weeks => GscPeriodType.Weekly,
            PeriodLength.Period12Weeks => GscPeriodType.Weekly,
            PeriodLength.Period6Months => GscPeriodType.Monthly,
            _ => GscPeriodType.Daily
        };
    }
}

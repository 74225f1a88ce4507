/*
 * Maps the six period strings offered by the GA4 page-tool schemas to PeriodLength values, so this
 * switch and PageGa4ChatToolSchemas.Periods must list identical spellings.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

using AiTools = Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

internal static class Ga4ChatPeriodParser
{
    public static bool TryParse(string? period, out AiTools.PeriodLength value)
    {
        switch (period)
        {
            case "period_7_days":
                value = AiTools.PeriodLength.Period7Days;
                return true;
            case "period_14_days":
                value = AiTools.PeriodLength.Period14Days;
                return true;
            case "period_28_days":
                value = AiTools.PeriodLength.Period28Days;
                return true;
            case "period_6_weeks":
                value = AiTools.PeriodLength.Period6Weeks;
                return true;
            case "period_12_weeks":
                value = AiTools.PeriodLength.Period12Weeks;
                return true;
            case "period_6_months":
                value = AiTools.PeriodLength.Period6Months;
                return true;
            // Null, unknown or differently cased input, such as the Search Console name
            // "last_7_days", returns false. value is set to Period7Days only to satisfy the out
            // parameter and must not be used.
            default:
                value = AiTools.PeriodLength.Period7Days;
                return false;
        }
    }
}

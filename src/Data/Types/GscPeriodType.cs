/*
 * Period granularity: daily, weekly or monthly; Daily is the default 0.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum GscPeriodType
{
    Daily,
    Weekly,
    Monthly
}

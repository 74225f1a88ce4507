/*
 * One quota counter: units Consumed and units Remaining, both zero when new.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GoogleAnalyticsQuotaStatusModel
{
    public int Consumed { get; set; }
    public int Remaining { get; set; }
}

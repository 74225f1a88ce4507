/*
 * Request naming the property whose data streams are listed; Required rejects a null, empty or
 * whitespace PropertyId.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public record ListGoogleAnalyticsPropertyDataStreamsApiRequest : GoogleAnalyticsApiRequestBase
{
    [Required]
    public string PropertyId { get; set; }
}

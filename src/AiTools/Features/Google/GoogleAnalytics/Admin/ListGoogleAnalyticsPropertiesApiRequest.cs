/*
 * Request naming the account whose properties are listed; Required rejects a null, empty or
 * whitespace account id.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public record ListGoogleAnalyticsPropertiesApiRequest : GoogleAnalyticsApiRequestBase
{
    [Required]
    public string GoogleAnalyticAccountId { get; set; }
}

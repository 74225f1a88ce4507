/*
 * Base request that requires a user id and an email under data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

public record GoogleAnalyticsApiRequestBase
{
    [Required]
    public virtual string UserId { get; set; }

    [Required]
    public virtual string Email { get; set; }
}

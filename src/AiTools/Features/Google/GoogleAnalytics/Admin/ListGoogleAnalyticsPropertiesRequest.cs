/*
 * Asks for the properties of one analytics account for a user e-mail; both must be set when built
 * and be non-empty when validated.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin
{
    public record ListGoogleAnalyticsPropertiesRequest
    {
        [Required]
        public required string GoogleAnalyticAccountId { get; set; }

        [Required]
        public required string Email { get; set; }
    }
}

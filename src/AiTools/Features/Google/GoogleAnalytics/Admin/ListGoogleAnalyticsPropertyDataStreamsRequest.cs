/*
 * Asks for the data streams of one analytics property for a user e-mail; both fields must be set
 * and non-empty.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin
{
    public record ListGoogleAnalyticsPropertyDataStreamsRequest
    {
        [Required]
        public required string PropertyId { get; set; }

        [Required]
        public required string Email { get; set; }
    }
}

/*
 * Carries the property id and account e-mail for the countries query, both of which must be given,
 * as the required modifier and [Required] attribute demand.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record ListGoogleAnalyticsPropertyCountriesRequest
{
    [Required]
    public required string PropertyId { get; set; }

    [Required]
    public required string Email { get; set; }
}

/*
 * Input for setting a site's GoogleAds link. The site, email, customer id and login customer id
 * must all be present for [Required] to pass.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class UpdateGoogleAdsMappingInput
{
    [Required]
    public Guid? SiteDefinitionId { [return: NotNull] get; set; }

    [Required]
    public string Email { [return: NotNull] get; set; } = null!;

    [Required]
    public string GoogleAdsCustomerId { [return: NotNull] get; set; } = null!;

    [Required]
    public string GoogleAdsLoginCustomerId { [return: NotNull] get; set; } = null!;
}

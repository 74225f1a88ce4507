/*
 * Input for setting a site's Ga link. The site, email, account, property and data stream ids are
 * required, while CountryId may be omitted.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class UpdateGaMappingInput
{
    [Required]
    public Guid? SiteDefinitionId { [return: NotNull] get; set; }

    /// <summary>
    /// null! only silences nullability warnings; an unset value is still null and fails [Required].
    /// </summary>
    [Required]
    public string Email { [return: NotNull] get; set; } = null!;

    [Required]
    public string AccountId { [return: NotNull] get; set; } = null!;

    [Required]
    public string PropertyId { [return: NotNull] get; set; } = null!;

    [Required]
    public string DataStreamId { [return: NotNull] get; set; } = null!;

    public string? CountryId { get; set; }
}

/*
 * Input for setting a site's Gsc link. All three values are required, and Url and Email start
 * empty, which [Required] rejects if they are left unset.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class UpdateGscMappingInput
{
    [Required]
    public Guid? SiteDefinitionId { [return: NotNull] get; set; }

    [Required]
    public string Url { [return: NotNull] get; set; } = string.Empty;

    [Required]
    public string Email { [return: NotNull] get; set; } = string.Empty;
}

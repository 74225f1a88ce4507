/*
 * Input naming the site whose mapping is disconnected; a null SiteDefinitionId fails [Required].
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class DisconnectSiteMappingInput
{
    [Required]
    public Guid? SiteDefinitionId { [return: NotNull] get; set; }
}

/*
 * A missing ContentIssueId fails Required validation rather than binding as an empty Guid.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class InputBase
{
    [Required]
    [NotNull]
    public Guid? ContentIssueId { get; set; }
}

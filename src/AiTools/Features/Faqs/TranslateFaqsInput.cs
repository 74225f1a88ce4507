/*
 * A translation request needs a second required content issue id besides ContentIssueId.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class TranslateFaqsInput : InputBase
{
    [Required]
    [NotNull]
    public Guid? SourceContentIssueId { get; set; }
}

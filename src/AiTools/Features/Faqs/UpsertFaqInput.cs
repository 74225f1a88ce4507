/*
 * Question and Answer must be present but may be empty, because AllowEmptyStrings is true.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class UpsertFaqInput : InputBase
{
    [NotNull]
    [Required(AllowEmptyStrings = true)]
    public string? Question { get; set; }

    [NotNull]
    [Required(AllowEmptyStrings = true)]
    public string? Answer { get; set; }
}

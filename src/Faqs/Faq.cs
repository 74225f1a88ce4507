/*
 * Plain FAQ entry. Question and Answer start empty, and each new instance gets a fresh random,
 * non-editable Id.
 */
using System;
using System.ComponentModel.DataAnnotations;

// Request bodies: members not marked [Required] are optional (as in the other input models).
#nullable disable

namespace Dorvatix.CMS.AiAssistant.Faqs;

public class Faq : IFaq
{
    [Editable(false)]
    public virtual Guid Id { get; set; } = Guid.NewGuid();

    public virtual string Question { get; set; } = string.Empty;

    public virtual string Answer { get; set; } = string.Empty;
}

/*
 * FAQ entry with a plain-text question, a rich-text answer and a Guid Id created per instance and
 * marked non-editable.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public class XhtmlStringFaq : IFaq
{
    [Editable(false)]
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Question { get; set; }

    public XhtmlString Answer { get; set; }
}

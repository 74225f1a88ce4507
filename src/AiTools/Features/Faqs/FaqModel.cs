/*
 * Adds editing state used while merging suggestions with stored FAQs: lock, status, pending
 * deletion, translation source, plus internal converter and content-area links.
 */
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Faqs;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class FaqModel : Faq
{
    internal IFaqModelConverter? ModelConverter { get; set; }
    internal ContentAreaItem? ExistingContentAreaItem { get; set; }
    public bool Locked { get; set; }
    public FaqStatus Status { get; set; }
    public bool ShouldDelete { get; set; }
    public string? TranslatedFrom { get; set; }
}

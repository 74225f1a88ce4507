/*
 * Gives FAQ items a GUID identity, using ContentGuid for content items with an empty Id.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public interface IFaq
{
    public Guid Id { get; set; }

    public static Guid GetFaqIdentity(IFaq faq) =>
        faq.Id != Guid.Empty ? faq.Id : faq is EPiServer.Core.IContent { ContentGuid: var contentGuid } ? contentGuid : Guid.Empty;
}

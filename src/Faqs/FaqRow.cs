/*
 * Pairs a FAQ model with its source type, version status and lock flag, and turns that into the
 * panel's item.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed record FaqRow(FaqModel Faq, string SourceType = null, string VersionStatus = null, bool CanEdit = true)
{
    /// <summary>
    /// An empty Id is replaced with a fresh Guid each time an item is built.
    /// </summary>
    public FaqGadgetItem ToItem() => new()
    {
        Id = Faq.Id == Guid.Empty ? Guid.NewGuid() : Faq.Id,
        Question = Faq.Question,
        Answer = Faq.Answer,
        SourceType = SourceType,
        VersionStatus = VersionStatus,
        CanEdit = CanEdit
    };
}

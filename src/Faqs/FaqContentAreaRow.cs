/*
 * Pairs an edited FAQ model with its FAQ object, the converter for its type and the content area
 * item it came from, if any.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Faqs;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed record FaqContentAreaRow(FaqModel Model, object Faq, IFaqModelConverter Converter, ContentAreaItem? ExistingItem)
{
    public Type FaqType => Converter.FaqType;

    public bool IsModified => Model.Status != FaqStatus.Existing;

    /// <summary>
    /// A null question or answer counts as empty, so null and empty text match; the comparison is
    /// ordinal and case-sensitive.
    /// </summary>
    public bool HasSameTextAs(FaqContentAreaRow other) =>
        string.Equals(Model.Question ?? string.Empty, other.Model.Question ?? string.Empty, StringComparison.Ordinal) &&
        string.Equals(Model.Answer ?? string.Empty, other.Model.Answer ?? string.Empty, StringComparison.Ordinal);

    public bool TryApplyTo(object existingFaq)
    {
        // Objects that do not implement IFaq are left untouched and report false.
        if (existingFaq is not IFaq faq)
        {
            return false;
        }

        // The id is restored after the converter runs, so the FAQ keeps its id whatever the model
        // carries.
        var id = faq.Id;

        var applied = Converter.TryApplyModel(faq, Model);
        faq.Id = id;

        return applied;
    }
}

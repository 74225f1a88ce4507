using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace Dorvatix.CMS.AiAssistant.Faqs;

/// <summary>Reads the FAQ rows of a stored value. A row stored without an id gets one derived from its
/// position among such rows, and a repeated id is replaced by one derived from it, so every row is unique.</summary>
internal sealed class FaqGadgetRowReader
{
    private const string Shared = "shared";
    private const string Inline = "inline";
    private const string Draft = "draft";
    private const string Published = "published";

    private readonly FaqGadgetContentReader content;
    private readonly FaqGadgetAccess access;

    public FaqGadgetRowReader(FaqGadgetContentReader content, FaqGadgetAccess access)
    {
        this.content = content;
        this.access = access;
    }

    public List<FaqRow> Read(
        object? value,
        IReadOnlyList<IFaqModelConverter> converters,
        string language)
    {
        return value switch
        {
            ContentArea area => this.ReadContentArea(area, converters, language),
            object                    => converters.ConvertToModels(value)
                                      .Select(faq => new FaqRow(faq, null, null, true))
                                      .ToList(),
            null => []};
    }

    /// <summary>Hands out the id a row will carry: a missing id is derived from the count of rows without
    /// one, and an id already handed out is derived from itself and how often it was repeated.</summary>
    private sealed class RowIds
    {
        private readonly HashSet<Guid> _used = [];
        private readonly Dictionary<Guid, int> _repeats = [];
        private int _legacyRows;

        public Guid Next(Guid faqId)
        {
            if(faqId == Guid.Empty)
            {
                var missing = Guid.Empty;
                faqId = Derive(missing, ++this._legacyRows);
            }
            else if (this._used.Contains(faqId))
            {
                this._repeats.TryGetValue(faqId, out var already);
                already++;
                this._repeats[faqId] = already;
                faqId = Derive(faqId, already);
            }

            this._used.Add(faqId);
            return faqId;
        }

        private static Guid Derive(Guid id, int number) => new(
            System.Security.Cryptography.SHA256.HashData(id.ToByteArray().Concat(BitConverter.GetBytes(number)).ToArray()).AsSpan(0, 16));
    }

    private List<FaqRow> ReadContentArea(
        ContentArea area,
        IReadOnlyList<IFaqModelConverter> converters,
        string language)
    {
        var rows = new List<FaqRow>();
        var ids = new RowIds();

        foreach (var item in area.Items)
        {
            var block = item.IsShared()
                ? this.ReadSharedBlock(item, language)
                : ReadInlineBlock(item);

            var converter = block.Faq is null
                ? null
                : converters.FirstOrDefault(x => x.FaqType.IsInstanceOfType(block.Faq));
            if(converter is not null)
            {
                var faqModel = converter.ConvertToModel(block.Faq);
                faqModel.Id = ids.Next(faqModel.Id != Guid.Empty ? faqModel.Id : (block.Faq as IContent)?.ContentGuid ?? Guid.Empty);
                faqModel.ModelConverter = converter;
                faqModel.ExistingContentAreaItem = item;

                if (block.HideText)
                {
                    faqModel.Question = string.Empty;
                    faqModel.Answer = string.Empty;
                }

                rows.Add(new FaqRow(faqModel, block.SourceType, block.VersionStatus, block.CanEdit));
            }
        }

        return rows;
    }

    /// <summary>An <see cref="Inline"/> item carries no version status of its own and is always editable.</summary>
    private static ItemBlock ReadInlineBlock(ContentAreaItem item)
    {
        return new(item.GetFaqFromContentAreaItem(), Inline, null, CanEdit: true);
    }

    /// <summary>A <see cref="Shared"/> item references a block of its own, read from its draft on the given
    /// language when there is one.</summary>
    private ItemBlock ReadSharedBlock(ContentAreaItem item, string language)
    {
        var draft = this.content.GetDraft(item.ContentLink, language);

        // A block without a draft on this language is read from the item itself.
        if(draft is null)
        {
            return this.ReadSharedBlockWithoutDraft(item);
        }

        // A person who may not edit the draft is shown the published copy they may read instead; without
        // one, the draft's row is returned with its text hidden.
        if (draft is IFaq itemFaq && !this.access.CanEdit(draft))
        {
            if (this.content.GetReadablePublished(item.ContentLink, language) is not IFaq published)
            {
                return new(itemFaq, Shared, VersionStatus: null, CanEdit: false, HideText: true);
            }

            return new(published, Shared, Published, CanEdit: false);
        }

        return new(
            draft as IFaq,
            Shared,
            VersionStatusOf(draft),
            CanEdit: this.access.CanWrite(draft));
    }

    /// <summary>A shared block with no draft on this language shows the item's own copy when this person
    /// may edit it or read its published version; otherwise its text is hidden.</summary>
    private ItemBlock ReadSharedBlockWithoutDraft(ContentAreaItem item)
    {
        var published = item.GetFaqFromContentAreaItem();
        if (published is not IContent block || (!this.access.CanEdit(block) && !this.access.CanReadPublished(block)))
        {
            // A block that is not content, or that this person may neither edit nor read published, has nothing to show.
            return new(published, Shared, null, CanEdit: false, HideText: true);
        }

        return new(published, Shared, VersionStatusOf(block), CanEdit: false);
    }

    private static string VersionStatusOf(IContent? content)
    {
        return content is not IVersionable versionable ||
               versionable.Status == VersionStatus.Published
            ? Published
            : Draft;
    }

    /// <param name="HideText">When set, the row is still returned but with its question and answer
    /// blanked out.</param>
    private sealed record ItemBlock(
        IFaq? Faq,
        string SourceType,
        string? VersionStatus,
        bool CanEdit,
        bool HideText = false);
}

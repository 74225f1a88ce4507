/*
 * Loads the content the FAQ gadget works on, in the language it asks for: the common draft of a
 * content item (the version an editor sees and saves), the nested content a property value leads
 * to (a content area item, a local block, a referenced item), every nested content of a content
 * data, and the published version of an item when the current user may read it.
 */
using System.Collections;
using Dorvatix.CMS.AiAssistant.ContentLoaders;
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqGadgetContentReader
{
    private readonly ICommonDraftContentResolver _commonDraftContentResolver;
    private readonly IContentRepository _contentRepository;
    private readonly FaqGadgetAccess _access;

    public FaqGadgetContentReader(
        ICommonDraftContentResolver commonDraftContentResolver,
        IContentRepository contentRepository,
        FaqGadgetAccess access)
    {
        _commonDraftContentResolver = commonDraftContentResolver;
        _contentRepository = contentRepository;
        _access = access;
    }

    /// <summary>
    /// The common draft in the language (a blank language means the master branch); content with
    /// no draft is loaded as it is. Null when nothing can be loaded.
    /// </summary>
    public IContent GetDraft(ContentReference link, string language)
    {
        if (ContentReference.IsNullOrEmpty(link))
        {
            return null;
        }

        var reference = link.ToReferenceWithoutVersion();
        return _commonDraftContentResolver.GetCommonDraftContent(reference, language)
               ?? (_contentRepository.TryGet(reference, GetLanguageSelector(language), out IContent content) ? content : null);
    }

    /// <summary>
    /// The content a property value leads to: item [index] of a content area (its shared block's
    /// draft, or its inline block), the draft a content reference points to, item [index] of a list,
    /// or a local block itself. Null when the value leads nowhere.
    /// </summary>
    public IContentData GetNestedContent(object value, int? index, string language)
    {
        switch (value)
        {
            case ContentArea contentArea:
                var items = contentArea.Items;
                if (index is not { } i || items is null || i < 0 || i >= items.Count)
                {
                    return null;
                }
                var item = items[i];
                return item.IsShared() ? GetDraft(item.ContentLink, language) : item.GetInlineBlock() as IContentData;
            case ContentReference contentReference:
                return index.HasValue ? null : GetDraft(contentReference, language);
            case IContentData contentData:
                return index.HasValue ? null : contentData;
            case IList list when index is { } listIndex && listIndex >= 0 && listIndex < list.Count:
                return list[listIndex] is { } element ? GetNestedContent(element, null, language) : null;
            default:
                return null;
        }
    }

    /// <summary>
    /// Every nested content of the data's properties: content area items and local blocks, each
    /// with the property it sits in.
    /// </summary>
    public IEnumerable<FaqNestedContent> GetNestedContents(IContentData contentData, string language)
    {
        foreach (var property in contentData.Property)
        {
            switch (property.Value)
            {
                case ContentArea contentArea when contentArea.Items is { } items:
                    for (var i = 0; i < items.Count; i++)
                    {
                        if (GetNestedContent(contentArea, i, language) is { } nested)
                        {
                            yield return new FaqNestedContent(property, i, nested);
                        }
                    }
                    break;
                case BlockData block:
                    yield return new FaqNestedContent(property, null, block);
                    break;
            }
        }
    }

    /// <summary>
    /// The published version in the language, when the current user may read it; otherwise null.
    /// </summary>
    public IContent GetReadablePublished(ContentReference link, string language)
    {
        if (ContentReference.IsNullOrEmpty(link)
            || !_contentRepository.TryGet(link.ToReferenceWithoutVersion(), GetLanguageSelector(language), out IContent content))
        {
            return null;
        }

        return _access.CanReadPublished(content) ? content : null;
    }

    private static LanguageSelector GetLanguageSelector(string language) =>
        string.IsNullOrWhiteSpace(language) ? LanguageSelector.MasterLanguage() : LanguageSelector.Fallback(language, true);
}

/// <summary>
/// A nested content found under a property, with its position in a content area when it has one.
/// </summary>
internal sealed record FaqNestedContent(PropertyData Property, int? Index, IContentData Content);

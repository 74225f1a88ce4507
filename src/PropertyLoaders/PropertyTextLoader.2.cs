/*
 * Flattens a content property into plain text. The public overload loads the content in the
 * requested language, converts the property value by its type, and falls back to
 * GetMetaDataProperty when conversion yields null. Content areas, references and nested content
 * are expanded recursively into the text of their properties, joined with spaces, while rich text
 * is stripped of tags and decoded. A set of visited content IDs keeps recursion from expanding the
 * same content twice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

public class PropertyTextLoader : PropertyContentLoaderBase, IPropertyTextLoader
{
    /// <summary>
    /// Entries are added in GetContentReferenceAsStrings and never removed in this class, so they
    /// persist across calls on the same instance.
    /// </summary>
    protected HashSet<int> LoadedContentReferences = new ();

    public PropertyTextLoader(IContentLoader contentLoader, IContentVersionRepository contentVersionRepository)
        : base(contentLoader, contentVersionRepository)
    {
    }

    public virtual string? GetPropertyAsString(string? contentId,
                                               string? propertyName,
                                               string? language,
                                               Dictionary<string, object?>? additionalData)
    {
        // A null or empty language means the master language.
        LanguageSelector languageSelector = string.IsNullOrEmpty(language)
            ? LanguageSelector.MasterLanguage()
            : new LanguageSelector(language);

        IContent? content = GetContent(contentId, languageSelector, additionalData);

        if (content is null)
        {
            return null;
        }

        return GetPropertyAsString(content, propertyName, languageSelector, additionalData);
    }

    protected virtual string? GetPropertyAsString(IContent content,
                                                  string? propertyName,
                                                  LanguageSelector languageSelector,
                                                  Dictionary<string, object?>? additionalData)
    {
        PropertyData? propertyData = GetPropertyData(content, propertyName);

        string? propertyAsString = propertyData is null
            ? null
            : GetPropertyDataAsString(propertyData, languageSelector, additionalData);

        // A null from conversion, whether the property is missing, holds media or has an
        // unsupported type, sends the lookup to GetMetaDataProperty.
        return propertyAsString ?? GetMetaDataProperty(content, propertyName);
    }

    protected virtual string? GetPropertyDataAsString(PropertyData? propertyData,
                                                      LanguageSelector languageSelector,
                                                      Dictionary<string, object?>? additionalData)
    {
        // A null-valued property returns an empty string rather than null, which keeps the caller
        // from falling back to metadata.
        if (propertyData.IsNull)
        {
            return string.Empty;
        }

        // MediaData must stay above the general IContentData case, or media would be expanded
        // property by property instead of yielding null.
        switch (propertyData!.Value)
        {
            case MediaData:
                return null;
            case ContentArea contentArea:
                // Nested text is joined with single spaces: properties giving "Title" and "Body"
                // produce "Title Body".
                return string.Join(" ", GetContentAreaAsStrings(contentArea, languageSelector, additionalData));
            case ContentReference contentReference:
                return string.Join(" ", GetContentReferenceAsStrings(contentReference, languageSelector, additionalData));
            case IContentData contentData:
                return string.Join(" ", GetContentAsStrings(contentData, languageSelector, additionalData));
            case XhtmlString xhtmlString:
                return GetXhtmlStringAsString(xhtmlString, additionalData);
            case IReadOnlyCollection<string> strings:
                return GetPropertyListItemAsString(strings, additionalData);
            case string value:
                return value;
            default:
                return null;
        }
    }

    /// <summary>
    /// Each set property is converted recursively; null conversions become empty strings, which
    /// still add a separator when joined.
    /// </summary>
    protected virtual IEnumerable<string?> GetContentAsStrings(IContentData contentData,
                                                               LanguageSelector languageSelector,
                                                               Dictionary<string, object>? additionalData)
    {
        foreach (PropertyData propertyData in contentData.Property)
        {
            if (!propertyData.IsPropertyData || propertyData.IsNull)
            {
                continue;
            }

            yield return GetPropertyDataAsString(propertyData, languageSelector, additionalData) ?? string.Empty;
        }
    }

    protected virtual IEnumerable<string?> GetContentAreaAsStrings(ContentArea contentArea,
                                                                   LanguageSelector languageSelector,
                                                                   Dictionary<string, object>? additionalData)
    {
        // Items with empty links are skipped; the rest are expanded in area order and flattened
        // into one sequence.
        return contentArea.Items.Where(contentAreaItem => !ContentReference.IsNullOrEmpty(contentAreaItem.ContentLink))
                          .SelectMany(contentAreaItem => GetContentReferenceAsStrings(contentAreaItem.ContentLink,
                                                                                      languageSelector,
                                                                                      additionalData));
    }

    /// <summary>
    /// As an iterator, this records the ID only when enumerated, which string.Join does.
    /// </summary>
    protected virtual IEnumerable<string?> GetContentReferenceAsStrings(ContentReference contentReference,
                                                                        LanguageSelector languageSelector,
                                                                        Dictionary<string, object>? additionalData)
    {
        // Prevent infinite loops
        if (!LoadedContentReferences.Add(contentReference.ID))
        {
            // Add returns false for an ID already seen, so a block referencing its own page yields
            // nothing on the second visit.
            yield break;
        }

        // Content that cannot be loaded in the selected language contributes nothing, though its
        // ID stays recorded.
        if (!ContentLoader.TryGet(contentReference, languageSelector, out IContent? nestedContent))
        {
            yield break;
        }

        foreach (string? nestedContentProperty in GetContentAsStrings(nestedContent, languageSelector, additionalData))
        {
            yield return nestedContentProperty;
        }
    }

    protected virtual string? GetXhtmlStringAsString(XhtmlString xhtmlString,
                                                     Dictionary<string, object>? additionalData)
    {
        // Tags are stripped before entities are decoded, so encoded text like &lt;b&gt; ends as a
        // literal "<b>" rather than being removed.
        return System.Web.HttpUtility.HtmlDecode(xhtmlString.ToHtmlString().RemoveHtmlTags());
    }

    protected virtual string? GetPropertyListItemAsString(IReadOnlyCollection<string> strings,
                                                          Dictionary<string, object>? additionalData)
    {
        // The index must arrive under "propertyListItemIndex" as a JsonElement holding a 32-bit
        // integer; otherwise null is returned and the caller falls back to metadata.
        if (additionalData is null ||
            !additionalData.TryGetValue("propertyListItemIndex", out object? index) ||
            index is not JsonElement element ||
            !element.TryGetInt32(out int i))
        {
            return null;
        }

        // Picks one item: index 1 of ["a", "b"] returns "b".
        return strings.ToArray()[i];
    }
}

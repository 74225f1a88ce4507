/*
 * Turns one or more named properties of a content item into plain text for an AI prompt. A public
 * call first resolves the item in the requested language and reads the property. It then branches
 * on the value's type: content areas, content references and local blocks recurse into every
 * property of the content they point to. Block types and properties marked with
 * AiExcludeFromPromptAttribute are skipped. Recursion is bounded by MaxDeepLevel and by
 * LoadedContentReferences, a set of visited content IDs that every call on the same instance
 * shares. Content-area text is stripped of markup and entities and joined into period-separated
 * sentences.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dorvatix.CMS.AiAssistant.ContentLoaders;
using Dorvatix.CMS.AiAssistant.Helpers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

/// <summary>
/// Collects property text from content, including all descendants (depth 1-10).
/// </summary>
public class PropertyTextLoader : PropertyContentLoaderBase, IPropertyTextLoader
{
    private readonly IContentLoader _contentLoader;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly LanguageSelectorResolver _languageSelectorResolver;
    private readonly ICommonDraftContentResolver _commonDraftContentResolver;

    /// <summary>
    /// Each nested block costs two levels, one for its reference and one for its properties. With
    /// 10, the properties of blocks nested four deep are read at level 9, while blocks nested five
    /// deep reach level 11 and contribute only empty strings.
    /// </summary>
    protected const int MaxDeepLevel = 10;
    /// <summary>
    /// Holds the IDs of content already expanded. It is filled in GetContentReferenceAsStrings and
    /// cleared nowhere in this class, so a block reached once is skipped on every later call
    /// through the same instance.
    /// </summary>
    protected HashSet<int> LoadedContentReferences;

    public PropertyTextLoader(
        IContentLoader contentLoader,
        IContentTypeRepository contentTypeRepository,
        LanguageSelectorResolver languageSelectorResolver,
        ICommonDraftContentResolver commonDraftContentResolver)
    {
        _contentLoader = contentLoader;
        _contentTypeRepository = contentTypeRepository;
        _languageSelectorResolver = languageSelectorResolver;
        _commonDraftContentResolver = commonDraftContentResolver;

        LoadedContentReferences = new HashSet<int>();
    }

    /// <summary>
    /// Resolves the common draft in the given language and loads its content type, which is needed
    /// to look up exclusion attributes; returns null when no draft is found.
    /// </summary>
    public virtual string GetPropertyAsString(ContentReference contentReference, string propertyName, string language, Dictionary<string, object> additionalData)
    {
        LanguageSelector selector = _languageSelectorResolver.GetLanguageSelector(language);
        IContent? content = _commonDraftContentResolver.GetCommonDraftContent(contentReference, selector);
        if (content is null)
        {
            return null;
        }

        ContentType? type = _contentTypeRepository.Load(content.ContentTypeID);
        return GetPropertyAsString(content, propertyName, selector, additionalData, type);
    }

    /// <summary>
    /// Reads each name through the single-property overload, which reloads the content each time,
    /// and skips blank values. With Or the first non-blank value wins: names Title, Body with Title
    /// empty and Body "x" give "x". Any other combination type concatenates with no separator, so
    /// "A" and "B" give "AB".
    /// </summary>
    public string GetPropertyAsString(
        ContentReference contentReference,
        PropertyCombinationType combinationType,
        IEnumerable<string> propertyNames,
        string language,
        Dictionary<string, object> additionalData)
    {
        StringBuilder stringBuilder = new();
        foreach (string propertyName in propertyNames)
        {
            string propertyValue = GetPropertyAsString(contentReference, propertyName, language, additionalData);
            if (string.IsNullOrWhiteSpace(propertyValue))
            {
                continue;
            }

            if (combinationType == PropertyCombinationType.Or)
            {
                return propertyValue;
            }

            stringBuilder.Append(propertyValue);
        }

        return stringBuilder.ToString();
    }

    protected virtual string GetPropertyAsString(
        IContent rootOwnerContent,
        string propertyName,
        LanguageSelector languageSelector,
        Dictionary<string, object> additionalData,
        ContentType contentType)
    {
        PropertyData? propertyData = GetPropertyData(rootOwnerContent, propertyName);
        string value = propertyData is null
            ? null
            : GetPropertyDataAsString(rootOwnerContent, propertyData, languageSelector, deepLevel: 1, additionalData, contentType);
        // The metadata fallback applies only to null: a missing property, a media value or an
        // unhandled type. A property that exists but is empty yields string.Empty and never falls
        // back.
        value ??= GetMetaDataProperty(rootOwnerContent, propertyName);

        return value;
    }

    protected virtual string GetPropertyDataAsString(
        IContent rootOwnerContent,
        PropertyData propertyData,
        LanguageSelector languageSelector,
        int deepLevel,
        Dictionary<string, object> additionalData,
        ContentType? contentType)
    {
        // Empty properties and anything past MaxDeepLevel give an empty string rather than null,
        // which also blocks the caller's metadata fallback.
        if (propertyData.IsNull || deepLevel > MaxDeepLevel)
        {
            return string.Empty;
        }

        object? value = propertyData.Value;

        // Case order matters: MediaData is tested before IContentData so media is never expanded.
        // Reference results are joined with spaces and content areas with periods.
        return value switch
        {
            MediaData _ => null,
            ContentArea ca => GetContentAreaAsStrings(rootOwnerContent, ca, languageSelector, deepLevel, additionalData),
            ContentReference contentReference => String.Join(" ", GetContentReferenceAsStrings(rootOwnerContent, contentReference, languageSelector, deepLevel, additionalData)),
            IContentData contentData => GetLocalBlockAsString(rootOwnerContent, contentData, languageSelector, deepLevel, additionalData),
            XhtmlString xhtmlString => GetXhtmlStringAsString(xhtmlString, additionalData),
            IReadOnlyCollection<string> propertyListItem => GetPropertyListItemAsString(propertyListItem, additionalData),
            string str => str,
            _ => null
        };
    }

    private string GetLocalBlockAsString(IContent rootOwnerContent, IContentData contentData, LanguageSelector languageSelector, int deepLevel, Dictionary<string, object> additionalData)
    {
        ContentType? blockType = _contentTypeRepository.Load(contentData.GetOriginalType());
        return IsContentTypeExcluded(blockType)
            ? string.Empty
            : String.Join(" ", GetContentAsStrings(rootOwnerContent, contentData, languageSelector, deepLevel, additionalData, blockType));
    }

    protected virtual IEnumerable<string> GetContentAsStrings(
        IContent rootOwnerContent,
        IContentData contentData,
        LanguageSelector languageSelector,
        int deepLevel,
        Dictionary<string, object> additionalData,
        ContentType contentType)
    {
        // Exclusion attributes are matched by property name on the CLR model of the given content
        // type. With no type or model the array is empty and nothing is excluded here.
        PropertyInfo[] propertyInfos = contentType?.ModelType?.GetProperties() ?? [];
        foreach (PropertyData? propertyData in contentData.Property)
        {
            if (propertyData.IsPropertyData && !propertyData.IsNull && !propertyData.IsMetaData)
            {
                PropertyInfo? propertyInfo = propertyInfos.FirstOrDefault(x => x.Name == propertyData.Name);
                if (propertyInfo is not null)
                {
                    AiExcludeFromPromptAttribute? attributeInstance = propertyInfo.GetCustomAttribute<AiExcludeFromPromptAttribute>();
                    // An attribute whose Exclude is false leaves the property included.
                    if (attributeInstance is not null && attributeInstance.Exclude)
                    {
                        continue;
                    }
                }

                // Children go one level deeper, and a null result becomes an empty string so the
                // sequence never holds null.
                yield return GetPropertyDataAsString(rootOwnerContent, propertyData, languageSelector, deepLevel + 1, additionalData, contentType) ?? String.Empty;
            }
        }
    }

    /// <summary>
    /// Every string from every item gets a closing period unless it is blank or already ends in
    /// one, so "Hello" and "World." become "Hello.World." before clean-up. An item listed twice
    /// adds nothing the second time because its ID is already visited.
    /// </summary>
    protected virtual string GetContentAreaAsStrings(IContent rootOwnerContent, ContentArea contentArea, LanguageSelector languageSelector, int deepLevel, Dictionary<string, object> additionalData)
    {
        StringBuilder builder = new();
        foreach (IContent content in GetContentAreaItemContents(contentArea))
        {
            foreach (string value in GetContentReferenceAsStrings(rootOwnerContent, content.ContentLink, languageSelector, deepLevel, additionalData))
            {
                builder.Append(value);
                if (!string.IsNullOrWhiteSpace(value) && !value.EndsWith("."))
                {
                    builder.Append('.');
                }
            }
        }

        string text = builder.ToString();
        // Markup, CDATA and line breaks are removed and spaces and dots collapsed before decoding,
        // so entity-encoded angle brackets survive as literal characters instead of being taken
        // for tags.
        text = StringHelpers.RemoveHtmlTags(text);
        text = StringHelpers.RemoveCdata(text);
        text = StringHelpers.RemoveCrLf(text);
        text = StringHelpers.RemoveRedundantSpaces(text);
        text = StringHelpers.RemoveRedundantDots(text);
        text = HttpUtility.HtmlDecode(text.Trim());
        builder.AppendLine(text);
        return text;
    }

    protected virtual IEnumerable<string> GetContentReferenceAsStrings(IContent rootOwnerContent, ContentReference contentReference, LanguageSelector languageSelector, int deepLevel, Dictionary<string, object> additionalData)
    {
        // Depth is checked before the visited set, so a reference that is too deep is not marked
        // as visited.
        if (deepLevel > MaxDeepLevel)
        {
            yield break;
        }

        // Add returns false for an ID already seen, which stops cycles where blocks reference each
        // other.
        if (!LoadedContentReferences.Add(contentReference.ID))
        {
            yield break;
        }

        if (!_contentLoader.TryGet<IContent>(contentReference, out var content))
        {
            yield break;
        }

        // A type that cannot be loaded counts as excluded.
        ContentType? type = _contentTypeRepository.Load(content.ContentTypeID);
        if (IsContentTypeExcluded(type))
        {
            yield break;
        }

        foreach (string item in GetContentAsStrings(rootOwnerContent, content, languageSelector, deepLevel + 1, additionalData, type))
        {
            yield return item;
        }
    }

    protected virtual string GetXhtmlStringAsString(XhtmlString xhtmlString, Dictionary<string, object> additionalData)
    {
        return HttpUtility.HtmlDecode(StringHelpers.RemoveHtmlTags(xhtmlString.ToHtmlString()));
    }

    protected virtual string GetPropertyListItemAsString(IReadOnlyCollection<string> strings, Dictionary<string, object> additionalData)
    {
        // The index must arrive as a JsonElement holding a 32-bit integer, as deserialised JSON
        // gives it; a boxed int or a string yields null.
        if (additionalData?.TryGetValue("propertyListItemIndex", out object objIndex) != true ||
            objIndex is not JsonElement jsonElement ||
            !jsonElement.TryGetInt32(out int index))
        {
            return null;
        }

        string[] array = strings.ToArray();

        // With items a, b, c, index 1 gives "b", while 3 or -1 gives null.
        if (index < 0 || index >= array.Length)
        {
            return null;
        }

        return array[index];
    }

    /// <summary>
    /// Yields only items that load and whose type is not excluded; GetContentReferenceAsStrings
    /// repeats the type check for each.
    /// </summary>
    protected virtual IEnumerable<IContent> GetContentAreaItemContents(ContentArea contentArea)
    {
        foreach (ContentAreaItem item in contentArea.Items)
        {
            if (!_contentLoader.TryGet<IContent>(item.ContentLink, out var content))
            {
                continue;
            }

            ContentType? type = _contentTypeRepository.Load(content.ContentTypeID);
            if (IsContentTypeExcluded(type))
            {
                continue;
            }

            yield return content;
        }
    }

    /// <summary>
    /// A null type is treated as excluded, so content of an unknown type never reaches the prompt.
    /// </summary>
    protected virtual bool IsContentTypeExcluded(ContentType contentType)
    {
        if (contentType is null)
        {
            return true;
        }

        AiExcludeFromPromptAttribute? attributeInstance = contentType.ModelType?.GetCustomAttribute<AiExcludeFromPromptAttribute>();
        return attributeInstance is not null && attributeInstance.Exclude;
    }
}

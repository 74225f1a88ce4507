/*
 * Turns stored target paths such as "mainBlock.SubBlock[1].MainBody" into reflected property
 * chains and editor-facing captions, and decides whether a shared-block issue can be translated.
 * Path resolution walks the dot-separated segments in order, looking each one up on the item type
 * of the property before it, so collections and arrays lead on to their element type. Captions are
 * built from that chain: caption callbacks come first, then [Display(Name)], then the .NET name,
 * and each path index is appended as a one-based number. When the chain can't be resolved, the raw
 * path is shown instead, so editors still see where the issue sits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Localization;
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

static class ContentIssueHelpers
{
    /// <summary>
    /// Goes between path segments in every caption string built here, both for resolved chains and
    /// for raw paths.
    /// </summary>
    const string DisplayNameSeparator = " › ";

    /// <summary>
    /// Takes the path and the content type GUID from the stored issue.
    /// </summary>
    public static bool TryGetTargetPropertyInfo(IContentTypeRepository contentTypeRepository, ContentIssue contentIssue, out PropertyInfo targetPropertyInfo) =>
        TryGetTargetPropertyInfo(contentTypeRepository, contentIssue.TargetPropertyName, contentIssue.ContentTypeGuid, out targetPropertyInfo);

    /// <summary>
    /// Returns false with a null out value for a blank path, an unknown content type GUID, or a
    /// path that doesn't resolve on the type's model class.
    /// </summary>
    public static bool TryGetTargetPropertyInfo(IContentTypeRepository contentTypeRepository, string targetPropertyName, Guid contentTypeGuid, out PropertyInfo targetPropertyInfo)
    {
        targetPropertyInfo = null;

        if (string.IsNullOrWhiteSpace(targetPropertyName))
        {
            return false;
        }

        var contentType = contentTypeRepository.Load(contentTypeGuid);

        if (contentType == null)
        {
            return false;
        }

        // If ModelType is null, the chain lookup returns null and this method returns false
        // instead of throwing.
        targetPropertyInfo = GetTargetPropertyInfo(contentType.ModelType, targetPropertyName);

        return targetPropertyInfo != null;
    }

    /// <summary>
    /// Resolves the last <see cref="PropertyInfo"/> of a possibly nested target path, e.g. "MainBody",
    /// "MainBody[1]" or "mainBlock.MainBody".
    /// </summary>
    public static PropertyInfo GetTargetPropertyInfo(Type ownerType, string targetPropertyName)
    {
        var chain = GetTargetPropertyChain(ownerType, targetPropertyName);

        // A non-null chain always has at least one entry, because Split yields at least one
        // segment and an empty segment fails the property lookup.
        return chain?.Last();
    }

    /// <summary>
    /// Resolves every <see cref="PropertyInfo"/> of a possibly nested target path, from top level
    /// down to the item itself, e.g. "mainBlock.SubBlock[1].MainBody" becomes
    /// [mainBlock, SubBlock, MainBody]. <c>null</c> when any segment doesn't exist.
    /// </summary>
    public static IReadOnlyList<PropertyInfo> GetTargetPropertyChain(Type ownerType, string targetPropertyName)
    {
        if (ownerType == null)
        {
            return null;
        }

        // The path must not be null, or Split throws; GetDisplayName rejects blank paths before it
        // gets here.
        var segments = targetPropertyName.Split('.');
        var type = ownerType;
        var chain = new List<PropertyInfo>(segments.Length);

        foreach (var segment in segments)
        {
            // Indexes only pick an item at runtime, so for the type lookup "SubBlock[1]" is the
            // same as "SubBlock".
            var name = StripIndexer(segment);
            // The lookup uses the exact, case-sensitive name of a public instance property, so a
            // segment whose case differs ends the walk with null.
            var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);

            if (property == null)
            {
                return null;
            }

            chain.Add(property);
            // The next segment is looked up on the item type, e.g. a List<T> property continues on
            // T and a block property on the block's own type.
            type = GetElementType(property.PropertyType);
        }

        return chain;
    }

    /// <summary>
    /// Removes every "[n]" group in the segment, not just the first one.
    /// </summary>
    static string StripIndexer(string segment) => Regex.Replace(segment, @"\[\d+\]", "");

    /// <summary>
    /// The item type of a generic enumerable, the element type of an array, or the type itself otherwise.
    /// </summary>
    static Type GetElementType(Type type)
    {
        // string implements IEnumerable<char>, so without this check a string property would
        // resolve to char.
        if (type == typeof(string))
        {
            return type;
        }

        if (type.IsArray)
        {
            return type.GetElementType();
        }

        if (type.IsGenericType && typeof(System.Collections.Generic.IEnumerable<>).IsAssignableFrom(type.GetGenericTypeDefinition()))
        {
            return type.GetGenericArguments()[0];
        }

        var enumerableInterface = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>));

        // Types that aren't enumerable are returned unchanged, so the walk goes on over their own
        // properties.
        return enumerableInterface?.GetGenericArguments()[0] ?? type;
    }

    /// <summary>
    /// Builds a "›"-joined caption string for the target property chain, e.g.
    /// "mainBlock › Sub Block 2 › Main Body". Captions fall back to the property's display name
    /// when none is given. When the chain doesn't resolve, a nested path is shown as its readable
    /// raw path and a single segment as its top-level caption plus the index.
    /// Returns <c>null</c> if even the top-level caption can't be resolved (e.g. a stale target path).
    /// </summary>
    public static string GetDisplayName(
        Type ownerType,
        string targetPropertyName,
        Func<string, string> topLevelCaption = null,
        Func<Type, string, string> nestedCaption = null)
    {
        if (string.IsNullOrWhiteSpace(targetPropertyName))
        {
            return null;
        }

        // One entry per segment, lined up with the chain by position; a segment without "[n]"
        // gives null, so no number is appended to it.
        var indexes = targetPropertyName.Split('.').Select(GetIndexer).ToList();
        var chain = GetTargetPropertyChain(ownerType, targetPropertyName);

        if (chain == null)
        {
            // No resolvable type info (e.g. the content type was removed). Show what we know:
            // the raw path with its indexes intact, so nothing is lost silently.
            if (indexes.Count > 1)
            {
                // Every nested path that fails to resolve takes this branch, even when the caption
                // callbacks could have named its first segment.
                return GetReadablePath(targetPropertyName, indexes);
            }

            // A single segment goes through the top-level caption callback; with no callback or no
            // caption the result is null, e.g. "MainBody[1]" with the caption "Main body" gives
            // "Main body 2".
            var caption = topLevelCaption?.Invoke(StripIndexer(targetPropertyName));

            return caption == null ? null : WithIndexer(caption, indexes[0]);
        }

        // Captions over the resolved chain; an unresolvable caption becomes null so BuildDisplayName
        // falls back to the property's display name.
        var captions = chain.Select((property, index) => index == 0
            ? topLevelCaption?.Invoke(property.Name)
            : nestedCaption?.Invoke(GetElementType(chain[index - 1].PropertyType), property.Name)).ToList();

        // Chain, captions and indexes line up by position, so the i-th index is appended to the
        // i-th caption; nested callbacks receive the item type of the parent property together
        // with the property name.
        return BuildDisplayName(chain, captions, indexes);
    }

    /// <summary>
    /// Joins captions with the path indexes the target path had, e.g. "mainBlock 1 › Sub Block 2 › Main Body".
    /// A <c>null</c> caption falls back to the property's display name.
    /// </summary>
    public static string BuildDisplayName(IReadOnlyList<PropertyInfo> chain, IReadOnlyList<string> captions, IReadOnlyList<int?> indexes = null) => string.Join(
        DisplayNameSeparator,
        chain.Select((property, index) => (captions != null && index < captions.Count ? captions[index] : null) ?? GetDisplayNameFromProperty(property))
             .Select((name, index) => WithIndexer(name, indexes != null && index < indexes.Count ? indexes[index] : null)));

    /// <summary>
    /// The raw path with its indexes shown as numbers, for when no type info resolves at all,
    /// e.g. "mainBlock.Blocks[1].MainBody" becomes "mainBlock › Blocks 2 › MainBody".
    /// </summary>
    static string GetReadablePath(string targetPropertyName, IReadOnlyList<int?> indexes) => string.Join(
        DisplayNameSeparator,
        targetPropertyName.Split('.')
                          .Select((segment, index) => WithIndexer(StripIndexer(segment), indexes[index])));

    /// <summary>
    /// A sort key for target paths: the same path with each path index zero-padded to a
    /// fixed width, so string ordering matches the target paths' ordering (plain ordering puts
    /// "mainBlock[10]" before "mainBlock[2]").
    /// </summary>
    public static string GetPathSortKey(string path) =>
        Regex.Replace(path ?? "", @"\[(\d+)\]", match => "[" + match.Groups[1].Value.PadLeft(10, '0') + "]");

    /// <summary>
    /// Runs the callback with CurrentUICulture set to the given culture, so culture-dependent
    /// lookups inside it use that culture; null keeps the current culture. The previous culture is
    /// restored in finally, even when the callback throws.
    /// </summary>
    public static T WithUiCulture<T>(CultureInfo culture, Func<T> action)
    {
        var previous = CultureInfo.CurrentUICulture;

        try
        {
            CultureInfo.CurrentUICulture = culture ?? previous;

            return action();
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }

    /// <summary>
    /// Reads only the first "[n]" of a segment; a number too large for int fails TryParse and gives
    /// null.
    /// </summary>
    static int? GetIndexer(string segment)
    {
        var match = Regex.Match(segment, @"\[(\d+)\]");

        return match.Success && int.TryParse(match.Groups[1].Value, out var index) ? index : null;
    }

    /// <summary>
    /// Stored indexes are zero-based and editors see one-based numbers: index 0 is shown as "Name
    /// 1", and a null index adds nothing.
    /// </summary>
    static string WithIndexer(string name, int? index) => index.HasValue ? $"{name} {index + 1}" : name;

    /// <summary>
    /// Uses the CMS localization service as the translator for the overload below.
    /// </summary>
    public static string GetPropertyEditorDisplayName(ContentType contentType, LocalizationService localizationService, string propertyName) =>
        GetPropertyEditorDisplayName(contentType, propertyName, (type, definition) => TranslateCaption(type, definition, localizationService));

    /// <summary>
    /// Resolves the translated caption of a property through the given translator.
    /// <c>null</c> when the content type or property is missing, or when the caption is empty
    /// or equal to the property name.
    /// </summary>
    public static string GetPropertyEditorDisplayName(ContentType contentType, string propertyName, Func<ContentType, PropertyDefinition, string> translateCaption)
    {
        if (contentType == null)
        {
            return null;
        }

        var propertyDefinition = FindPropertyDefinition(contentType, propertyName);

        return propertyDefinition == null
            ? null
            : NormalizeCaption(translateCaption(contentType, propertyDefinition), propertyDefinition.Name);
    }

    /// <summary>
    /// Property definitions are matched without regard to case, unlike the reflection walk above.
    /// </summary>
    static PropertyDefinition FindPropertyDefinition(ContentType contentType, string propertyName) =>
        contentType.PropertyDefinitions.FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase));

    static string TranslateCaption(ContentType contentType, PropertyDefinition definition, LocalizationService localizationService) =>
        localizationService.GetContentTypePropertyDisplayName(contentType, definition);

    /// <summary>
    /// A caption that is empty or just the property name itself is treated like not being there.
    /// </summary>
    public static string NormalizeCaption(string caption, string propertyName)
    {
        var normalized = caption?.Trim();

        // The comparison with the property name is ordinal, so a caption that differs only in case
        // is kept.
        return string.IsNullOrEmpty(normalized) || string.Equals(normalized, propertyName, StringComparison.Ordinal) ? null : normalized;
    }

    /// <summary>
    /// The [Display(Name)] attribute if set, otherwise the .NET property name.
    /// </summary>
    public static string GetDisplayNameFromProperty(PropertyInfo property) =>
        property.GetCustomAttribute<DisplayAttribute>() is { } display && !string.IsNullOrWhiteSpace(display.Name) ? display.Name : property.Name;

    /// <summary>
    /// Whether the item lives in a different content than the one that owns it, i.e. a shared block.
    /// </summary>
    public static bool IsSharedBlockContentIssue(this ContentIssue contentIssue) =>
        IsSharedBlockContentIssue(contentIssue.OwnerContentId, contentIssue.TargetContentId);

    /// <summary>
    /// A target id of null means the item lives in the owner itself; an owner id of null with a
    /// target id of 7 still counts as shared.
    /// </summary>
    static bool IsSharedBlockContentIssue(int? ownerContentId, int? targetContentId) =>
        targetContentId != ownerContentId && targetContentId.HasValue;

    /// <summary>
    /// True when the shared block's target property resolves and is marked CultureSpecific.
    /// </summary>
    public static bool IsSharedBlockContentIssueTranslatable(IContentTypeRepository contentTypeRepository, ContentIssue contentIssue) =>
        IsSharedBlockContentIssueTranslatable(contentTypeRepository, contentIssue.TargetPropertyName, contentIssue.ContentTypeGuid);

    public static bool IsSharedBlockContentIssueTranslatable(IContentTypeRepository contentTypeRepository, string targetPropertyName, Guid contentTypeGuid)
    {
        // Every resolution failure, whether a blank path, an unknown type or a missing property,
        // counts as not translatable.
        var targetPropertyInfo = TryGetTargetPropertyInfo(contentTypeRepository, targetPropertyName, contentTypeGuid, out var propertyInfo) ? propertyInfo : null;

        // Only the last property of the path is checked for the attribute, not the properties
        // above it.
        return targetPropertyInfo?.GetCustomAttribute<CultureSpecificAttribute>() != null;
    }
}

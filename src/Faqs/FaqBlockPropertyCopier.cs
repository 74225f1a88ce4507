/*
 * Copies property values between objects by reflection, matching public properties by exact name.
 * A property copies only when it is readable, non-indexed and not excluded on the source, and
 * writable on the target with a type the target accepts. Anything else on the target is left
 * untouched. The two name methods return a fresh array on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal static class FaqBlockPropertyCopier
{
    internal static string[] GetContentPropertyNames() =>
    [
        "Id",
        "ContentGuid",
        "ContentLink",
        "ContentTypeID",
        "ExistingLanguages",
        "IsDeleted",
        "Language",
        "MasterLanguage",
        "Name",
        "ParentLink",
        "RouteSegment",
        "SetChangedOnPublish",
        "StartPublish",
        "StopPublish",
        "Status",
        "IsPendingPublish",
        "Created",
        "CreatedBy",
        "Changed",
        "ChangedBy",
        "Saved",
        "ContentAssetsID",
        "Category"
    ];

    /// <summary>
    /// A subset of the content list. It leaves out ContentTypeID, Status, IsPendingPublish, the
    /// Created, Changed and Saved fields, ContentAssetsID and Category.
    /// </summary>
    internal static string[] GetInlineBlockExcludedPropertyNames() =>
    [
        "Id",
        "ContentGuid",
        "ContentLink",
        "ExistingLanguages",
        "IsDeleted",
        "Language",
        "MasterLanguage",
        "Name",
        "ParentLink",
        "RouteSegment",
        "SetChangedOnPublish",
        "StartPublish",
        "StopPublish"
    ];

    internal static void CopyPublicWritableProperties(
        object source,
        object target,
        IEnumerable<string>? excludedPropertyNames = null)
    {
        // A null exclusion list excludes nothing. Matching is ordinal, so "contentlink" would not
        // exclude ContentLink.
        var excludedProperties = new HashSet<string>(excludedPropertyNames ?? [], StringComparer.Ordinal);
        var targetProperties = target
            .GetType()
            .GetProperties()
            .Where(x => x.CanWrite && x.GetIndexParameters().Length == 0 && !excludedProperties.Contains(x.Name))
            .ToDictionary(x => x.Name);

        foreach (var sourceProperty in source
            .GetType()
            .GetProperties()
            .Where(x => x.CanRead && x.GetIndexParameters().Length == 0 && !excludedProperties.Contains(x.Name)))
        {
            if (!targetProperties.TryGetValue(sourceProperty.Name, out var targetProperty))
            {
                continue;
            }

            // Compares declared types. A string source is skipped for an int target, while a
            // property declared as a subclass copies into one declared as its base.
            if (!targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
            {
                continue;
            }

            targetProperty.SetValue(target, sourceProperty.GetValue(source));
        }
    }
}

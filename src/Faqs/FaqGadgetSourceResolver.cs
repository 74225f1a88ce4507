/*
 * Finds which content and properties an FAQ list's AI generation should read as source text. With
 * no configured source names it points at the context content with no property name. Otherwise it
 * searches depth-first through nested content from the context content to the list's owner. It
 * then asks the property loader for source and target pairs along that path. Sources that are null
 * or sit on content the user cannot edit are dropped, and the first remaining owner with its
 * property names is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqGadgetSourceResolver
{
    private readonly FaqGadgetContentReader _content;
    private readonly IPropertyLoader _propertyLoader;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly FaqGadgetAccess _access;

    public FaqGadgetSourceResolver(
        FaqGadgetContentReader content,
        IPropertyLoader propertyLoader,
        IContentTypeRepository contentTypeRepository,
        FaqGadgetAccess access)
    {
        _content = content;
        _propertyLoader = propertyLoader;
        _contentTypeRepository = contentTypeRepository;
        _access = access;
    }

    /// <summary>Returns null when no source can be found.</summary>
    public FaqGadgetSource Resolve(
        ContentReference contextLink, IContent contextContent, FaqPropertyLocation list,
        IAiFaqsGeneratorAttribute attribute, IReadOnlyList<IFaqModelConverter> converters, string language)
    {
        var configured = attribute.SourcePropertyNames;
        // A null or empty name list means the whole context content is the source, combined with
        // And.
        if (configured is null || configured.Length <= 0)
        {
            return new FaqGadgetSource
            {
                ContentLink = contextLink.ToString(),
                SourcePropertyName = null,
                PropertyCombinationType = PropertyCombinationType.And
            };
        }

        return ResolveConfigured(contextContent, list, configured, attribute.SourcePropertyCombinationType, converters, language);
    }

    private FaqGadgetSource ResolveConfigured(
        IContent contextContent, FaqPropertyLocation list, string[] configuredPropertyNames,
        PropertyCombinationType combinationType, IReadOnlyList<IFaqModelConverter> converters, string language)
    {
        var owner = list.Owner;
        var contentType = _contentTypeRepository.Load(owner.ContentTypeID);
        // A content type that cannot be loaded gives Guid.Empty rather than failing.
        var property = new ContentIssueProperty(owner.ContentTypeID, contentType?.GUID ?? Guid.Empty)
        {
            SourcePropertyNames = configuredPropertyNames,
            TargetPropertyName = list.Path,
            ContentIssueType = ContentIssueType.Faq,
            ContentIssueScanType = ContentIssueScanType.Attribute,
            FaqModelConverters = converters
        };

        // When the owner is not reachable from the context content, an empty path is passed on
        // instead of null.
        var viaContext = FindPathTo(owner, contextContent, language);

        var pairs = _propertyLoader.GetSourceTargetPropertyDataPairs(owner, contextContent, property, viaContext ?? new List<IContent>());

        var sourceProperties = pairs
            .SelectMany(x => x.SourceProperties)
            .Where(x => x.SourceValue is not null)
            .Where(x => _access.CanEdit(x.OwnerContent ?? owner))
            .ToList();
        // Null tells the caller that no usable source exists. The service turns that into a
        // SourceContextRequired refusal.
        if (sourceProperties.Count == 0)
        {
            return null;
        }

        // Only the first owner is kept. For example, sources Body on page P and Intro on block B,
        // with P listed first, give P and "Body".
        var sourceOwner = sourceProperties[0].OwnerContent ?? owner;
        var names = sourceProperties
            .Where(x => IsSameContent(x.OwnerContent ?? owner, sourceOwner))
            .Select(x => x.SourcePropertyName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.Ordinal)
            .ToList();

        return new FaqGadgetSource
        {
            ContentLink = sourceOwner.ContentLink.ToString(),
            SourcePropertyName = names.Count == 0
                ? string.Join(",", configuredPropertyNames)
                : string.Join(",", names),
            PropertyCombinationType = combinationType
        };
    }

    /// <summary>A content path from the live content to the list's owner; null when none is found.</summary>
    private List<IContent> FindPathTo(IContent target, IContent from, string language)
    {
        // The path always starts with the context content. It is the whole path when the owner is
        // the context content itself.
        var path = new List<IContent> { from };
        if (IsSameContent(from, target))
        {
            return path;
        }

        // Visited keys are version-less links compared case-insensitively, so content that nests
        // itself cannot loop forever.
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ContentKey(from) };
        return Descend(from, target, path, visited, language) ? path : null;
    }

    private bool Descend(
        IContentData current, IContent target, List<IContent> path, HashSet<string> visited, string language)
    {
        // Nested data that is not IContent is searched into but never added to the path or marked
        // visited.
        foreach (var child in _content.GetNestedContents(current, language).Select(x => x.Content))
        {
            if (child is not IContent content)
            {
                if (Descend(child, target, path, visited, language))
                {
                    return true;
                }
                continue;
            }

            // The target is added without a visited check, so it is found even when reached
            // through another branch.
            if (IsSameContent(content, target))
            {
                path.Add(content);
                return true;
            }

            if (visited.Add(ContentKey(content)))
            {
                path.Add(content);
                if (Descend(content, target, path, visited, language))
                {
                    return true;
                }
                // A branch that did not lead to the target is removed, so the path holds only the
                // chain that reaches the target.
                path.RemoveAt(path.Count - 1);
            }
        }
        return false;
    }

    /// <summary>
    /// Both links drop version and work id, so a draft and its published version count as the same
    /// content.
    /// </summary>
    private static bool IsSameContent(IContent left, IContent right) =>
        left.ContentLink.ToReferenceWithoutVersion().CompareToIgnoreWorkID(right.ContentLink.ToReferenceWithoutVersion());

    private static string ContentKey(IContent content) =>
        content.ContentLink.ToReferenceWithoutVersion().ToString();
}

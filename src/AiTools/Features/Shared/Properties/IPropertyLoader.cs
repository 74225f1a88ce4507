/*
 * Reads CMS property data in three ways: one property by name, the source data for a content item
 * from a string of source property names, and source-target pairs for a content issue property.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

public interface IPropertyLoader
{
    PropertyData GetPropertyData(IContentData contentData, string propertyName);

    object GetSourceData(IContent ownerContent, string sourcePropertyNames);

    /// <summary>
    /// The sourceSearchContents argument defaults to null, so callers can omit it.
    /// </summary>
    IEnumerable<PropertyDataPair> GetSourceTargetPropertyDataPairs(IContent targetContent, IContent containerContent, ContentIssueProperty contentIssueProperty, IEnumerable<IContent> sourceSearchContents = null);
}

/*
 * Maps a content issue to the FAQ converters for the property it targets. Only FAQ-type issues
 * whose target property can be found through ContentIssueHelpers reach the registry. Every other
 * issue yields an empty list.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.DataAbstraction;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal class FaqModelConverterResolver(
    FaqModelConverterRegistry faqModelConverterRegistry,
    IContentTypeRepository contentTypeRepository)
{
    public IReadOnlyList<IFaqModelConverter> ResolveAll(ContentIssue contentIssue)
    {
        if (contentIssue.ContentIssueType != (int)ContentIssueType.Faq)
        {
            return [];
        }

        if (!ContentIssueHelpers.TryGetTargetPropertyInfo(contentTypeRepository, contentIssue, out System.Reflection.PropertyInfo? propertyInfo))
        {
            return [];
        }

        return faqModelConverterRegistry.ResolveAll(propertyInfo);
    }
}

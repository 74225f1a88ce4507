/*
 * Declares internal lookups from a content issue to CMS content. Owner and target content come
 * through Try-pattern methods that report success as a bool. Further members return the current
 * text, the current value, the current CMS FAQs, the source text, the source content data, and a
 * link or URL for the source property.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Faqs;
using EPiServer.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

internal interface IContentIssueContentLoader
{
    bool TryGetOwnerContent(ContentIssue contentIssue, out IContent ownerContent);
    bool TryGetTargetContent(ContentIssue contentIssue, out IContent targetContent);
    /// <summary>
    /// ownerContent and targetContent are optional here, so a caller that already resolved them
    /// through the Try methods can pass them in.
    /// </summary>
    string GetCurrentText(ContentIssue entity, IContent ownerContent = null, IContent targetContent = null);
    object GetCurrentValue(ContentIssue entity, IContent targetContent);
    /// <summary>
    /// Besides the FAQ list, this also returns a read-only list of FAQ model converters through an
    /// out parameter.
    /// </summary>
    List<FaqModel> GetCurrentCmsFaqs(ContentIssue contentIssue, IContent targetContent, out IReadOnlyList<IFaqModelConverter> faqModelConverters);
    Task<string> GetSourceTextAsync(ContentIssue contentIssue, IContent ownerContent = null);
    Task<SourceContentData> GetSourceContentDataAsync(IContent ownerContent, ContentIssue contentIssue);
    ContentLinkOrUrl GetSourcePropertyContentLinkOrUrl(IContent ownerContent, ContentIssue contentIssue);
}

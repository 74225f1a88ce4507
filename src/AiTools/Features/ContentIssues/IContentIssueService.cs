/*
 * Declares listing, text suggestion, editing and publishing of content issues. Only
 * SuggestTextAsync takes a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public interface IContentIssueService
{
    Task<ListContentIssuesResponse> ListAsync(ListContentIssuesInput input);
    Task<SuggestTextResponse> SuggestTextAsync(SuggestTextInput input, CancellationToken cancellationToken);
    Task<EditResponse> EditAsync(EditInput input);
    Task<PublishManyResponse> PublishManyAsync(PublishManyInput publishManyInput);
    /// <summary>
    /// The issue types are a params array, so callers may list any number of them or none. The site
    /// definition id is nullable.
    /// </summary>
    Task PublishAsync(Guid? siteDefinitionId, string language, params Data.Types.ContentIssueType[] contentIssueTypes);
}

/*
 * Defines the contract that the issue page controller calls: listing issue pages and fetching one,
 * each cancellable through an optional token.
 */
using EPiServer.Security;
using Microsoft.Extensions.Logging;
using Dorvatix.CMS.AiAssistant.Models.Contents.Properties;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;

public interface IIssuePageService
{
    Task<ListIssuePageResponse> ListAsync(ListIssuePageInput request, CancellationToken cancellationToken = default);
    Task<GetIssuePageResponse> GetAsync(GetIssuePageInput request, CancellationToken cancellationToken = default);
}

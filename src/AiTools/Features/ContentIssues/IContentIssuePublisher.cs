/*
 * Publishes many content issue items in one call, optionally for a given principal, and returns
 * the resulting content issue models. The publisher names itself through ProviderName.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public interface IContentIssuePublisher
{
    Task<IEnumerable<ContentIssueModel>> PublishManyAsync(
        IEnumerable<PublishContentItem> publishContentIssues,
        IPrincipal principal = null,
        CancellationToken cancellationToken = default);

    string ProviderName { get; }
}

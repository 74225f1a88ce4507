/*
 * Declares data access for finding which content uses a content type, including content from
 * external providers. It also fetches reference information for a batch of content ids.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.ContentProviders;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal interface IContentModelUsageRepository
{
    /// <summary>
    /// Results are streamed as an async sequence, and the token can cancel the listing partway.
    /// </summary>
    IAsyncEnumerable<ContentUsage> ListContentOfContentTypeAsync(ContentType contentType, IEnumerable<ContentType> contentTypes, int languageBranchId, CancellationToken cancellationToken = new CancellationToken());

    List<ContentUsage> ListExternalContentOfContentType(IEnumerable<IExternalContentProvider> externalContentProviders);

    /// <summary>
    /// The cache removal is scoped by a language branch id rather than cleared for all languages.
    /// </summary>
    void RemoveContentUsageCache(int languageBranchId);
}

public interface IContentUsageRepositorySlim
{
    /// <summary>
    /// Takes many content ids in one call together with an owner language id.
    /// </summary>
    Task<List<ReferenceInformation>> GetReferencesAsync(IEnumerable<int> contentIds, int ownerLanguageId, CancellationToken cancellationToken = default);
}

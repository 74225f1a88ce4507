/*
 * Resolves a domain to its final domain asynchronously, with an optional cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

internal interface IDomainRedirectResolver
{
    Task<string> GetFinalDomainAsync(string domain, CancellationToken cancellationToken = default);
}

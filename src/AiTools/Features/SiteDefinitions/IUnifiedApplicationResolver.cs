/*
 * Resolves a unified application from a content reference, a host name or the current context,
 * each in sync and async forms. The fallbackToWildcard argument defaults to false, so callers must
 * opt in to wildcard fallback.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

public interface IUnifiedApplicationResolver
{
    /// <summary>
    /// Each sync method has an async counterpart that takes the same arguments plus an optional
    /// cancellation token.
    /// </summary>
    UnifiedApplication GetByContent(ContentReference contentReference, bool fallbackToWildcard = false);

    Task<UnifiedApplication> GetByContentAsync(
        ContentReference contentReference,
        bool fallbackToWildcard = false,
        CancellationToken cancellationToken = default);

    UnifiedApplication GetByHostName(string hostname, bool fallbackToWildcard = false);

    UnifiedApplication GetByHostname(string hostname, bool fallbackToWildcard = false);

    Task<UnifiedApplication> GetByHostNameAsync(
        string hostname,
        bool fallbackToWildcard = false,
        CancellationToken cancellationToken = default);

    Task<UnifiedApplication> GetByHostnameAsync(
        string hostname,
        bool fallbackToWildcard = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The context overloads take no lookup key, so the result depends on state the implementation
    /// reads for itself.
    /// </summary>
    UnifiedApplication GetByContext();

    Task<UnifiedApplication> GetByContextAsync(CancellationToken cancellationToken = default);
}

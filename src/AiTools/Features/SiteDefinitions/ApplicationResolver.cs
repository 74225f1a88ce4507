/*
 * Wraps the CMS application resolver so callers get a UnifiedApplication record whose id, display
 * name, entry point, assets root and URL are read from the matched Application when it is built.
 * Every lookup, whether by content, by hostname or by current context, sync or async, delegates to
 * IApplicationResolver and passes the result through ToUnifiedApplication, which turns a null
 * application into null. GetByHostName and GetByHostNameAsync only forward to the methods spelled
 * with a lowercase n.
 */
using Dorvatix.CMS.AiAssistant.Extensions;
using EPiServer.Applications;
using EPiServer.Core;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

/// <summary>
/// Its properties are set in the constructor from the Application's extension methods, while
/// GetPrimaryHost still asks the wrapped Application each time.
/// </summary>
public sealed record UnifiedApplication
{
    public UnifiedApplication(Application application)
    {
        Id = application.GetApplicationId();
        DisplayName = application.DisplayName;
        EntryPoint = application.GetEntryPoint();
        AssetsRoot = application.GetAssetsRoot();
        Url = application.GetUrl();
        Application = application;
    }

    public Guid Id { get; set; }
    public string DisplayName { get; set; }
    public ContentReference EntryPoint { get; set; }
    public ContentReference AssetsRoot { get; set; }
    public Uri Url { get; set; }
    public Application Application { get; init; }

    /// <summary>
    /// Delegates to the wrapped Application for the given culture.
    /// </summary>
    public ApplicationHost GetPrimaryHost(CultureInfo cultureInfo)
    {
        return Application.GetPrimaryHost(cultureInfo);
    }
}

public class UnifiedApplicationResolver : IUnifiedApplicationResolver
{
    private readonly IApplicationResolver _applicationResolver;

    public UnifiedApplicationResolver(IApplicationResolver applicationResolver)
    {
        _applicationResolver = applicationResolver;
    }

    public UnifiedApplication GetByContent(ContentReference contentReference, bool fallbackToWildcard = false)
    {
        Application match = _applicationResolver.GetByContent(contentReference, fallbackToWildcard);

        return ToUnifiedApplication(match);
    }

    public async Task<UnifiedApplication> GetByContentAsync(ContentReference contentReference, bool fallbackToWildcard = false, CancellationToken cancellationToken = default)
    {
        Application match = await _applicationResolver.GetByContentAsync(contentReference, fallbackToWildcard, cancellationToken);

        return ToUnifiedApplication(match);
    }

    public UnifiedApplication GetByHostName(string hostname, bool fallbackToWildcard = false)
    {
        return GetByHostname(hostname, fallbackToWildcard);
    }

    public UnifiedApplication GetByHostname(string hostname, bool fallbackToWildcard = false)
    {
        // Hostname lookups return a match object, so its Application is taken out before
        // conversion.
        var match = _applicationResolver.GetByHostname(hostname, fallbackToWildcard);

        return ToUnifiedApplication(match.Application);
    }

    public Task<UnifiedApplication> GetByHostNameAsync(string hostname, bool fallbackToWildcard = false, CancellationToken cancellationToken = default)
    {
        return GetByHostnameAsync(hostname, fallbackToWildcard, cancellationToken);
    }

    public async Task<UnifiedApplication> GetByHostnameAsync(string hostname, bool fallbackToWildcard = false, CancellationToken cancellationToken = default)
    {
        var match = await _applicationResolver.GetByHostnameAsync(hostname, fallbackToWildcard, cancellationToken);

        return ToUnifiedApplication(match.Application);
    }

    public UnifiedApplication GetByContext()
    {
        Application match = _applicationResolver.GetByContext();

        return ToUnifiedApplication(match);
    }

    public async Task<UnifiedApplication> GetByContextAsync(CancellationToken cancellationToken = default)
    {
        Application match = await _applicationResolver.GetByContextAsync(cancellationToken);

        return ToUnifiedApplication(match);
    }
    /// <summary>
    /// Null in gives null out, so each public lookup returns null when nothing matches.
    /// </summary>
    private static UnifiedApplication ToUnifiedApplication(Application application)
    {
        if (application != null)
        {
            return new UnifiedApplication(application);
        }

        return null;
    }
}

/*
 * Finds the host a domain ends up on after following HTTP redirects, and caches successful results
 * per normalized domain in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

internal class DomainRedirectResolver : IDomainRedirectResolver
{
    private readonly static ConcurrentDictionary<string, string> _finalDomainCache = [];

    public async Task<string> GetFinalDomainAsync(string domain, CancellationToken cancellationToken = default)
    {
        domain = NormalizeDomain(domain);

        // Only successful lookups are cached, so failures are tried again on the next call.
        if (_finalDomainCache.TryGetValue(domain, out string finalDomain))
        {
            return finalDomain;
        }

        using var handler = new HttpClientHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 10,
            AutomaticDecompression = System.Net.DecompressionMethods.All
        };

        using var http = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        try
        {
            // Only the headers are awaited; the handler follows up to 10 redirects, and
            // RequestMessage then holds the last request URI.
            using var response = await http.GetAsync(domain, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            var finalUri = response.RequestMessage?.RequestUri;

            if (finalUri == null)
            {
                return string.Empty;
            }

            _finalDomainCache[domain] = finalUri.Host;

            return finalUri.Host;
        }
        catch
        {
            // Any failure, including a timeout or cancellation, returns the normalized input with
            // its scheme instead of a bare host.
            return domain;
        }
    }

    private static string NormalizeDomain(string domain)
    {
        domain = domain.Trim();

        if (domain.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase) == false
            && domain.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase) == false)
        {
            domain = Uri.UriSchemeHttps + "://" + domain;
        }

        return domain;
    }
}

/*
 * Downloads page HTML or extracted text, attaching the caller's Cookie header only when the target
 * has the same scheme, host and port as the cookie origin. The preview, public and text methods
 * all go through GetHtmlAsync, which takes the cookie and origin from an HttpRequest when none are
 * passed in. The chat path follows redirects itself, one hop at a time. It refuses any hop that
 * leaves the original origin, leaves http or https, carries user info or lands on a login-like
 * path, and it gives up after five redirects. The metadata methods read only the status, ETag and
 * media type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.Pages
{
    public class PageHtmlRetriever
    {
        private readonly AiAssistantHttpClientFactory _httpClientFactory;

        //Why 5? This number is fairly arbitrary but tries to be a reasonable measure to avoid being
        //stuck in endless redirect loops without actually limiting valid use cases.
        private const int MaximumChatPageRedirects = 5;

        /// <summary>
        /// nameof yields "Cookie". The same name is used to read the incoming header and to set the
        /// outgoing one.
        /// </summary>
        private const string _cookieHeaderName = nameof(HttpRequestHeader.Cookie);

        public PageHtmlRetriever(AiAssistantHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// isPreview is true only when an HttpRequest is supplied; a null request makes this behave
        /// like a public fetch.
        /// </summary>
        public Task<(HttpStatusCode StatusCode, string? Result)> GetPagePreviewHtmlAsync(string url, HttpRequest? httpRequest) => 
            GetHtmlAsync(url, httpRequest, null, null, isPreview: httpRequest != null);

        public Task<(HttpStatusCode StatusCode, string? Result)> GetPagePublicHtmlAsync(string url, CancellationToken cancellationToken = default) =>
            GetHtmlAsync(url, null, null, null, false, cancellationToken);

        /// <summary>
        /// The status code is passed through unchanged. A non-success response yields empty HTML,
        /// which is still handed to ExtractContentText, so callers must check the status.
        /// </summary>
        public async Task<(HttpStatusCode StatusCode, string? Result)> GetPageTextAsync(
            string url,
            bool isPreview,
            HttpRequest? httpRequest = null,
            string? cookieHeader = null,
            CancellationToken cancellationToken = default, Uri cookieOrigin = null)
        {
            (HttpStatusCode StatusCode, string Html) = await GetHtmlAsync(url, httpRequest, cookieHeader, cookieOrigin, isPreview, cancellationToken);

            return (StatusCode, HtmlDocumentHelpers.ExtractContentText(Html, true, Array.Empty<string>()));
        }

        internal async Task<(HttpStatusCode StatusCode, string? Result)> GetChatPageTextAsync(
            string url,
            string cookieHeader,
            Uri cookieOrigin,
            CancellationToken cancellationToken)
        {
            // Relative URLs, non-http schemes and URLs with user info are answered with Forbidden
            // before any request is sent.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var originalUri) || !IsHttpUri(originalUri))
            {
                return (HttpStatusCode.Forbidden, null);
            }

            using var client = _httpClientFactory.Create(false);
            var currentUri = originalUri;

            // The loop runs up to six times: the first request plus up to five redirected ones. A
            // redirect received on the last pass returns Forbidden.
            for (var redirectCount = 0; redirectCount <= MaximumChatPageRedirects; redirectCount++)
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, currentUri);
                // Credentials are forwarded manually so HttpClient never replays them across
                // an unvalidated redirect chain; only the re-verified same-origin request adds one.
                if (!string.IsNullOrWhiteSpace(cookieHeader) && cookieOrigin is not null && HasSameOrigin(currentUri, cookieOrigin))
                {
                    request.Headers.Add(_cookieHeaderName, cookieHeader);
                }

                using var response = await client.SendAsync(request, cancellationToken);
                var statusCode = (int)response.StatusCode;

                if (statusCode is >= 300 and < 400)
                {
                    // Redirect targets come from the server, so each hop is rebuilt from
                    // its predecessor and revalidated before crawl state is updated.
                    if (redirectCount == MaximumChatPageRedirects || response.Headers.Location is null)
                    {
                        return (HttpStatusCode.Forbidden, null);
                    }

                    var location = response.Headers.Location.IsAbsoluteUri
                        ? response.Headers.Location
                        : new Uri(currentUri, response.Headers.Location);

                    // Each hop is compared with the original URI, not the previous hop, so the
                    // chain cannot drift to another origin step by step. A login-like target is
                    // still allowed when its path equals the original path, so requesting a login
                    // page directly works.
                    if (!IsHttpUri(location) ||
                        !HasSameOrigin(originalUri, location) ||
                        IsAuthenticationRedirect(originalUri, location))
                    {
                        return (HttpStatusCode.Forbidden, null);
                    }

                    currentUri = location;
                    continue;
                }

                // The URI reported by the response is checked again with the same rules. If the
                // client followed a redirect on its own, a response from another origin or from a
                // login page is still refused.
                var finalUri = response.RequestMessage?.RequestUri ?? currentUri;
                if (finalUri is null ||
                    !IsHttpUri(finalUri) ||
                    !HasSameOrigin(originalUri, finalUri) ||
                    IsAuthenticationRedirect(originalUri, finalUri))
                {
                    return (HttpStatusCode.Forbidden, null);
                }

                if (!response.IsSuccessStatusCode)
                {
                    // An empty string marks a page that was reached but failed; null marks a
                    // request that was refused.
                    return (response.StatusCode, string.Empty);
                }

                var html = await response.Content.ReadAsStringAsync(cancellationToken);
                return (response.StatusCode, HtmlDocumentHelpers.ExtractContentText(html, true, Array.Empty<string>()));
            }

            // Every pass either returns or continues, and the last-pass check returns first, so
            // this line is not reached in practice.
            return (HttpStatusCode.Forbidden, null);
        }

        /// <summary>
        /// Rejecting user info, as in user:pass@host, keeps credentials embedded in the URL from
        /// being followed.
        /// </summary>
        private static bool IsHttpUri(Uri uri) =>
            uri.IsAbsoluteUri &&
            (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
             uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) &&
            string.IsNullOrEmpty(uri.UserInfo);

        private static bool IsAuthenticationUri(Uri uri)
        {
            var authSegments = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "auth",
                "authenticate",
                "authentication",
                "login",
                "signin",
                "sign-in",
            };

            // Each path segment is unescaped and cut at its first dot. So "/Account/Login.aspx"
            // and "/sign%2Din" both match, while "/login-help" does not.
            return uri.AbsolutePath
                .Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(segment => Uri.UnescapeDataString(segment).Split('.')[0])
                .Any(authSegments.Contains);
        }

        private static bool IsAuthenticationRedirect(Uri originalUri, Uri targetUri) =>
            IsAuthenticationUri(targetUri) && !HasSamePath(originalUri, targetUri);

        /// <summary>
        /// Case and trailing slashes are ignored, so "/Login/" equals "/login".
        /// </summary>
        private static bool HasSamePath(Uri first, Uri second) =>
            first.AbsolutePath.TrimEnd('/')
                .Equals(second.AbsolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

        private static bool HasSameOrigin(Uri target, Uri origin) =>
            target.IsAbsoluteUri &&
            origin.IsAbsoluteUri &&
            target.Scheme.Equals(origin.Scheme, StringComparison.OrdinalIgnoreCase) &&
            target.IdnHost.Equals(origin.IdnHost, StringComparison.OrdinalIgnoreCase) &&
            target.Port == origin.Port;

        private async Task<(HttpStatusCode, string?)> GetHtmlAsync(
            string url,
            HttpRequest? httpRequest = null,
            string? cookieHeader = null,
            Uri cookieOrigin = null,
            bool isPreview = false,
            CancellationToken cancellationToken = default)
        {
            // An explicit cookie header and origin take priority over the values read from
            // httpRequest.
            var headerCookie = cookieHeader ?? GetCookieHeader(httpRequest);
            var requestOrigin = cookieOrigin ?? GetRequestOrigin(httpRequest);
            var requestedUri = Uri.TryCreate(url, UriKind.Absolute, out Uri requestUri) ? requestUri : null;
            var sendCookie = requestedUri is not null &&
                             !string.IsNullOrWhiteSpace(headerCookie) &&
                             requestOrigin is not null &&
                             HasSameOrigin(requestedUri, requestOrigin);
            // The factory receives true only when neither preview mode nor cookie forwarding
            // applies.
            using var client = _httpClientFactory.Create(!(isPreview || sendCookie));

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Only resend cookies when the scan URL is same-origin.
            if (sendCookie)
            {
                request.Headers.Add(_cookieHeaderName, headerCookie);
            }

            using var response = await client.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                // Non-success returns the status with empty HTML, so the body is never read.
                return (response.StatusCode, string.Empty);
            }

            var html = await response.Content.ReadAsStringAsync(cancellationToken);
            return (response.StatusCode, html);
        }

        public async Task<HttpStatusCode> GetPagePublicStatusAsync(string url)
        {
            var (statusCode, _, _) = await GetPagePublicMetadataAsync(url);
            return statusCode;
        }

        public async Task<(HttpStatusCode StatusCode, string? ETag, string? MediaType)> GetPagePublicMetadataAsync(
            string url,
            CancellationToken cancellationToken = default)
        {
            using var client = _httpClientFactory.Create(true);
            // ResponseHeadersRead returns as soon as the headers arrive; the body is disposed
            // without being read.
            using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // The ETag string keeps its quotes and any W/ prefix, for example W/"abc".
            return (response.StatusCode, response.Headers.ETag?.ToString(), response.Content.Headers.ContentType?.MediaType);
        }

        public static bool IsHtmlResponse(HttpStatusCode statusCode, string? mediaType)
        {
            // Non-2xx responses and a missing media type count as HTML. For example, 404 with
            // application/json returns true, while 200 with application/pdf returns false.
            if ((int)statusCode is < 200 or > 299 || string.IsNullOrWhiteSpace(mediaType))
            {
                return true;
            }

            return string.Equals(mediaType, "text/html", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(mediaType, "application/xhtml+xml", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// StringValues.ToString joins repeated Cookie header values with commas.
        /// </summary>
        private static string GetCookieHeader(HttpRequest? httpRequest) => 
            httpRequest != null && httpRequest.Headers.TryGetValue(_cookieHeaderName, out var cookieValues) ? 
                cookieValues.ToString() : 
                null;

        private static Uri GetRequestOrigin(HttpRequest httpRequest) => 
            httpRequest != null && 
            (httpRequest.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
             httpRequest.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) &&
            Uri.TryCreate($"{httpRequest.Scheme}://{httpRequest.Host}", UriKind.Absolute, out var origin) ? 
                new Uri(origin.GetLeftPart(UriPartial.Authority)) : 
                null;
    }
}

/*
 * Turns site domains and page URLs into an absolute form with a scheme, and checks whether a URL's
 * host and port equal a site domain. NormalizeUrl reuses NormalizeDomain to resolve root-relative
 * paths before it rewrites the host and adds a trailing slash.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer;
using System;

namespace Dorvatix.CMS.AiAssistant.Helpers
{
    internal static class UrlHelpers
    {
        public static string NormalizeDomain(string domain)
        {
            domain = domain.Trim();

            if (!domain.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase)
                && !domain.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase))
            {
                domain = Uri.UriSchemeHttps + "://" + domain;
            }

            return domain.Trim('/');
        }

        public static string NormalizeUrl(string url, string domainWithoutScheme = null, bool removeQueryString = false)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            url = url.Trim();

            if (url.StartsWith("/") && domainWithoutScheme != null)
            {
                url = NormalizeDomain(domainWithoutScheme) + url;
            }

            var urlBuilder = new UrlBuilder(url);

            if (removeQueryString)
            {
                urlBuilder.Query = string.Empty;
                urlBuilder.Fragment = string.Empty;
            }

            // An absolute URL on any other host is moved onto the given domain, keeping its path.
            if (domainWithoutScheme != null && !string.Equals(urlBuilder.Host, domainWithoutScheme, StringComparison.OrdinalIgnoreCase))
            {
                urlBuilder.Host = domainWithoutScheme;
            }

            if (urlBuilder.Path == null || !urlBuilder.Path.EndsWith("/"))
            {
                urlBuilder.Path += "/";
            }

            url = urlBuilder.ToString();

            return url;
        }

        public static bool UrlBelongsToSite(string siteDomain, string url)
        {
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(siteDomain))
            {
                return false;
            }

            try
            {
                // Authority includes a non-default port, so "example.com:8080" does not match
                // "example.com"; URLs that fail to parse count as outside the site.
                return string.Equals(new UrlBuilder(url).Uri.Authority, siteDomain, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}

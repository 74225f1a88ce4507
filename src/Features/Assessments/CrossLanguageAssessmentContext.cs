/*
 * Gathers site-wide crawl data for a site. It fetches robots.txt through PageHtmlRetriever, takes
 * sitemap URLs from its Sitemap lines or else probes common sitemap paths, then downloads the
 * sitemaps recursively, following index entries, and flattens their page URLs.
 * CreateCrossLanguageContextAsync runs these steps in that order and returns the filled context.
 * Request and parse failures are mostly recorded as status codes or InvalidFormat flags on the
 * result rather than thrown.
 */
using Dorvatix.CMS.AiAssistant.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments
{
    public class CrossLanguageAssessmentContext
    {
        /// <summary>
        /// Starts every collection empty, so a context built directly never exposes null lists.
        /// </summary>
        public CrossLanguageAssessmentContext(Uri siteUrl)
        {
            SiteUrl = siteUrl;
            RobotsTxt = new RobotsTxtData();
            Sitemaps = new List<SitemapData>();
            PageUrlsInSitemaps = new List<string>();
        }

        public Uri SiteUrl { get; set; }
        public RobotsTxtData RobotsTxt { get; set; }
        public List<SitemapData> Sitemaps { get; set; }
        public List<string> PageUrlsInSitemaps { get; set; }

        /// <summary>
        /// The token is passed only into sitemap loading; the robots.txt fetch and the guessing
        /// step don't receive it.
        /// </summary>
        public static async Task<CrossLanguageAssessmentContext> CreateCrossLanguageContextAsync(PageHtmlRetriever pageHtmlRetriever, Uri siteUrl, CancellationToken cancellationToken)
        {
            var robotsTxt = await GetRobotsTxt(pageHtmlRetriever, siteUrl);

            var sitemapUrls = await FindSitemapsAsync(siteUrl, robotsTxt.Content);

            // When no sitemap is found, nothing is loaded and the list stays empty.
            var sitemaps = sitemapUrls.Count == 0
                ? new List<SitemapData>() 
                : await LoadSitemapsAsync(sitemapUrls, cancellationToken);

            return new CrossLanguageAssessmentContext(siteUrl)
            {
                RobotsTxt = robotsTxt,
                Sitemaps = sitemaps,
                PageUrlsInSitemaps = SitemapData.FlattenPageUrls(sitemaps).ToList()
            };
        }

        private static async Task<RobotsTxtData> GetRobotsTxt(PageHtmlRetriever pageHtmlRetriever, Uri siteUrl)
        {
            string robotsTxtContent = null;
            // Standard Uri resolution applies: a base path ending in /en/ keeps /en/, while one
            // ending in /en resolves robots.txt against the parent path.
            var combined = new Uri(siteUrl, "robots.txt");
            HttpStatusCode? robotsStatusCode;
            // Failures become a status instead of an exception: request errors and cancellations
            // record 503, anything else records 500, and Content stays null.
            try
            {
                (HttpStatusCode ResponseStatusCode, string ResponseContent) response = await pageHtmlRetriever.GetPagePublicHtmlAsync(combined.AbsoluteUri);
                robotsStatusCode = response.ResponseStatusCode;
                robotsTxtContent = response.ResponseContent;
            }
            catch (HttpRequestException)
            {
                robotsStatusCode = HttpStatusCode.ServiceUnavailable;
            }
            catch (OperationCanceledException)
            {
                robotsStatusCode = HttpStatusCode.ServiceUnavailable;
            }
            catch (Exception)
            {
                robotsStatusCode = HttpStatusCode.InternalServerError;
            }

            return new RobotsTxtData
            {
                Url = combined.AbsoluteUri,
                StatusCode = robotsStatusCode,
                Content = robotsTxtContent
            };
        }

        private static async Task<HashSet<string>> FindSitemapsAsync(Uri siteUrl, string robotsTxtContent)
        {
            var sitemaps = new HashSet<string>();

            if (!string.IsNullOrWhiteSpace(robotsTxtContent))
            {
                // Multiline makes ^ match at each line start, and matching ignores case; (.+) also
                // captures a trailing \r, which Trim removes, so "sitemap: X\r" yields "X".
                var matches = Regex.Matches(robotsTxtContent, @"^Sitemap:\s*(.+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                foreach (Match match in matches.Cast<Match>().Where(m => m.Groups.Count > 1))
                {
                    sitemaps.Add(match.Groups[1].Value.Trim());
                }
            }

            // Guessing happens only when robots.txt is missing, empty or lists no sitemap.
            if(sitemaps.Count == 0)
            {
                // Try to guess sitemap location
                var sitemapUrl = await GuessSitemapLocationAsync(siteUrl);
                if (!string.IsNullOrWhiteSpace(sitemapUrl))
                {
                    sitemaps.Add(sitemapUrl);
                }
            }

            return sitemaps;

        }

        /// <summary>
        /// Builds a client per call with gzip decompression; a non-success status returns null
        /// content without reading the body.
        /// </summary>
        private static async Task<(HttpStatusCode StatusCode, string Content)> ReadSitemapAsync(string sitemapUrl)
        {
            using var handler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip
            };
            using var client = new HttpClient(handler);
            var sitemapResponse = await client.GetAsync(sitemapUrl);

            if (!sitemapResponse.IsSuccessStatusCode)
                return (sitemapResponse.StatusCode, null);

            var sitemapContent = await sitemapResponse.Content.ReadAsStringAsync();
            return (sitemapResponse.StatusCode, sitemapContent);
        }

        /// <summary>
        /// One case-insensitive visited set is shared across all roots, so a sitemap reachable from
        /// two roots is read once and appears only under the first; roots that return null are left
        /// out.
        /// </summary>
        public static async Task<List<SitemapData>> LoadSitemapsAsync(IEnumerable<string> sitemapUrls, CancellationToken ct = default)
        {
            var results = new List<SitemapData>();
            var visitedUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var sitemapUrl in sitemapUrls)
            {
                var sitemapData = await ReadSitemapRecursiveAsync(sitemapUrl, visitedUrls, 0, ct);
                if (sitemapData != null)
                {
                    results.Add(sitemapData);
                }
            }

            return results;
        }

        private static async Task<SitemapData> ReadSitemapRecursiveAsync(
            string url,
            HashSet<string> visited,
            int depth,
            CancellationToken cancellationToken = default)
        {
            // URLs are marked visited before fetching, which ends cycles; since depth over 5 is
            // refused, the root and up to five nested levels are read.
            if (string.IsNullOrWhiteSpace(url) || depth > 5 || !visited.Add(url))
                return null;

            var sitemap = new SitemapData { Url = url };

            try
            {
                var (statusCode, content) = await ReadSitemapAsync(url);

                sitemap.StatusCode = statusCode;
                sitemap.Content = content;

                // Any status other than 200, or an empty body, returns the node with its status
                // and content but no children or page URLs.
                if (statusCode != HttpStatusCode.OK || string.IsNullOrWhiteSpace(content))
                    return sitemap;

                var doc = XDocument.Parse(content);
                // Only elements in the sitemaps.org 0.9 namespace are read, so a well-formed
                // document in another namespace yields nothing, while non-XML content such as a
                // plain text list throws and is flagged below.
                XNamespace ns = "http://www.sitemaps.org/schemas/sitemap/0.9";

                // A document may hold both sitemap and url entries; each child loc is followed
                // recursively, and null results (visited, too deep, blank) are skipped.
                var childSitemaps = doc.Descendants(ns + "sitemap")
                    .Select(s => s.Element(ns + "loc")?.Value)
                    .Where(loc => !string.IsNullOrEmpty(loc));

                foreach (var loc in childSitemaps)
                {
                    var childSitemap = await ReadSitemapRecursiveAsync(loc, visited, depth + 1, cancellationToken);
                    if (childSitemap != null)
                        sitemap.ChildSitemaps.Add(childSitemap);
                }

                var urlEntries = doc.Descendants(ns + "url")
                    .Select(u => u.Element(ns + "loc")?.Value)
                    .Where(loc => !string.IsNullOrEmpty(loc));

                sitemap.PageUrls.AddRange(urlEntries);
            }
            catch (Exception)
            {
                // Request or parse failures set InvalidFormat; the status falls back to 500 only
                // when no HTTP status was recorded, so a successful fetch with bad XML keeps its
                // 200.
                sitemap.InvalidFormat = true;
                sitemap.StatusCode ??= HttpStatusCode.InternalServerError;
            }

            return sitemap;
        }

        /// <summary>
        /// Sends a HEAD request for each candidate path in order and returns the first absolute URL
        /// that answers with a success status; errors move on to the next candidate, and null means
        /// none answered.
        /// </summary>
        private static async Task<string> GuessSitemapLocationAsync(Uri siteUrl)
        {
            using var handler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip
            };
            using var client = new HttpClient(handler);

            string[] candidates =
            {
                "sitemap.xml",
                "sitemap_index.xml",
                "sitemap.xml.gz",
                "sitemap.txt"
            };

            foreach (var candidate in candidates)
            {
                try
                {
                    var url = new Uri(siteUrl, candidate);
                    var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, url.AbsoluteUri));
                    if (response.IsSuccessStatusCode)
                    {
                        return url.AbsoluteUri;
                    }
                }
                catch
                {
                    // Ignore failures for invalid guesses
                }
            }

            return null;
        }
    }
}

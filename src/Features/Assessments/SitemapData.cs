/*
 * One node of a sitemap tree: its URL, status, raw content, child sitemaps found in an index, page
 * URLs and a parse-failure flag. Flatten walks nodes depth-first, with each node before its
 * children, and FlattenPageUrls does the same for page URLs.
 */
using System.Collections.Generic;
using System.Net;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments
{
    public class SitemapData
    {
        public string Url { get; set; } = string.Empty;
        public HttpStatusCode? StatusCode { get; set; }
        public string Content { get; set; }

        public List<SitemapData> ChildSitemaps { get; set; } = new List<SitemapData>();
        public List<string> PageUrls { get; set; } = new List<string>();

        public bool InvalidFormat { get; set; }

        // Flattens all child sitemaps (recursively)
        public static IEnumerable<SitemapData> Flatten(IEnumerable<SitemapData> nodes)
        {
            // Lazy pre-order walk: roots A (with child B) and C yield A, B, C, and each new
            // enumeration walks the tree again.
            foreach (var node in nodes)
            {
                yield return node;
                foreach (var child in Flatten(node.ChildSitemaps))
                    yield return child;
            }
        }

        // Flattens all page URLs recursively
        public static IEnumerable<string> FlattenPageUrls(IEnumerable<SitemapData> nodes)
        {
            // Yields a node's own URLs before its children's; duplicates across nodes are kept.
            foreach (var node in nodes)
            {
                foreach (var url in node.PageUrls)
                    yield return url;

                foreach (var url in FlattenPageUrls(node.ChildSitemaps))
                    yield return url;
            }
        }
    }
}

/*
 * Reads a page's canonical link tag and grades it, keeping one result per URL for the crawler's
 * lifetime. GetCanonicalLinkAsync hands every caller for the same URL one shared lazy task, so
 * ProcessAsync runs once per URL. ProcessAsync uses a given parsed document, else given HTML, else
 * fetches the public HTML. ExtractCanonicalLink then classifies the first canonical tag it finds.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Pages;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant;

public class CanonicalLinkCrawler
{
    private readonly PageHtmlRetriever _pageHtmlRetriever;
    private readonly ConcurrentDictionary<string, Lazy<Task<CanonicalLinkInfo>>> _canonicalCache;

    public CanonicalLinkCrawler(PageHtmlRetriever pageHtmlRetriever)
    {
        _pageHtmlRetriever = pageHtmlRetriever;
        _canonicalCache = new ConcurrentDictionary<string, Lazy<Task<CanonicalLinkInfo>>>();
    }

    public Task<CanonicalLinkInfo> GetCanonicalLinkAsync(string url, string html = null, HtmlDocument doc = null)
    {
        // The key is the URL alone: once a URL is cached, html and doc from later calls are
        // ignored, and load-error results stay cached too. GetOrAdd may build extra Lazy wrappers
        // under contention, but only the stored one is evaluated, and ExecutionAndPublication lets
        // its task start once.
        return _canonicalCache.GetOrAdd(url,
            key => new Lazy<Task<CanonicalLinkInfo>>(() => ProcessAsync(key, html, doc),
                LazyThreadSafetyMode.ExecutionAndPublication)).Value;
    }

    private async Task<CanonicalLinkInfo> ProcessAsync(string url, string html, HtmlDocument doc)
    {
        try
        {
            if (doc is null)
            {
                if (html is null)
                {
                    (HttpStatusCode htmlStatusCode, string fetchedHtml) =
                        await _pageHtmlRetriever.GetPagePublicHtmlAsync(url);
                    // Any status of 300 or above, redirects included, counts as a load failure.
                    if ((int)htmlStatusCode > 299)
                    {
                        return new CanonicalLinkInfo(CanonicalValidationError.CanonicalHtmlLoadError, string.Empty);
                    }

                    html = fetchedHtml;
                }

                doc = new HtmlDocument();
                doc.LoadHtml(html);
            }
        }
        catch (Exception)
        {
            // Any exception while fetching or parsing becomes the same load error with an empty
            // href.
            return new CanonicalLinkInfo(CanonicalValidationError.CanonicalHtmlLoadError, string.Empty);
        }

        return ExtractCanonicalLink(doc);
    }

    private CanonicalLinkInfo ExtractCanonicalLink(HtmlDocument doc)
    {
        string xPath = "//link[@rel='canonical']";
        // The first matching tag wins, and the rel value must match exactly, so rel="Canonical" is
        // treated as missing.
        HtmlNode canonicalNode = doc.DocumentNode.SelectSingleNode(xPath);

        if (canonicalNode is null)
        {
            return new CanonicalLinkInfo(CanonicalValidationError.Missing, string.Empty);
        }

        string href = canonicalNode.GetAttributeValue("href", string.Empty);

        if (string.IsNullOrWhiteSpace(href))
        {
            return new CanonicalLinkInfo(CanonicalValidationError.EmptyHref, string.Empty);
        }

        if (Uri.TryCreate(href, UriKind.Absolute, out Uri uri))
        {
            if (uri.Scheme == Uri.UriSchemeHttp)
            {
                return new CanonicalLinkInfo(CanonicalValidationError.InsecureProtocol, href);
            }

            return new CanonicalLinkInfo(CanonicalValidationError.None, href);
        }

        if (href.StartsWith("/"))
        {
            return new CanonicalLinkInfo(CanonicalValidationError.None, href);
        }

        // Example: "./page" or "page" gives RelativePathWarning, while "page/sub" falls through to
        // Malformed.
        if (href.StartsWith(".") || !href.Contains("/"))
        {
            return new CanonicalLinkInfo(CanonicalValidationError.RelativePathWarning, href);
        }

        return new CanonicalLinkInfo(CanonicalValidationError.Malformed, href);
    }
}

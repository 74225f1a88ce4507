/*
 * Provides helpers shared by synchronizers that match analytics data to stored pages: a URL-to-ID
 * lookup and the joining of diagnostic messages into one report line.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Base class for GA + GSC synchronizer implementations. Provides shared helpers like page ID lookup and message combining.
/// </summary>
internal abstract class GoogleAnalyticsDataSynchronizerBase : GoogleDataSynchronizerBase
{
    /// <summary>
    /// Creates a lookup dictionary from a collection of pages, mapping URL → Page ID.
    /// </summary>
    protected static Dictionary<string, Guid> CreatePageIdLookup(IEnumerable<GscPage> pages)
    {
        // Keys are compared ordinally, so URLs must match exactly, including letter case; with
        // duplicate URLs, TryAdd keeps the first page's ID.
        var dictionary = new Dictionary<string, Guid>(StringComparer.Ordinal);

        foreach (var page in pages)
        {
            dictionary.TryAdd(page.Url, page.Id);
        }

        return dictionary;
    }


    /// <summary>
    /// Combines multiple diagnostic messages into a single formatted message, or null if there are no messages to combine.
    /// </summary>
    protected string? CombineMessages(List<string> messages, string siteName, string synchronizerName)
    {
        if (messages.Count == 0)
            return null;

        // For messages "a" and "b", site "Main" and name "GA" this yields "GA synchronization on
        // the site Main: a; b.".
        return $"{synchronizerName} synchronization on the site {siteName}: {string.Join("; ", messages)}.";
    }
}

/*
 * Holds the shared state of one site scan: the existing issues, pages and links passed in, plus
 * batches of newly found ones. Callers add finds through the TryAdd methods, which first record
 * each key in a private found-set. WriteBatchIfFullAsync runs the WriteBatchAsync callback once
 * enough links are batched. ClearBatch empties the three batch dictionaries but not the
 * found-sets, so a key found once is never batched again in the same scan.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;
using Dorvatix.CMS.AiAssistant.ContentProviders;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal class IssueScannerContext
{
    /// <summary>
    /// These sets outlive ClearBatch and make duplicate rejection hold for the whole scan, not just
    /// one batch.
    /// </summary>
    private readonly HashSet<string> _foundContentKeys;
    private readonly HashSet<string> _foundPageKeys;
    private readonly HashSet<(string PageKey, string LinkId)> _foundLinkKeys;

    public IssueScannerContext(
        string mainLanguage,
        SiteProfile siteProfile,
        ScanSiteStatus scanSiteStatus,
        HashSet<ContentReference> siteContainerReferences,
        IEnumerable<ContentIssueProperty> contentIssueProperties,
        Dictionary<Guid, Dictionary<Guid, ContentIssue>> existContentIssues,
        Dictionary<Guid, Dictionary<Guid, IssuePage>> existIssuePages,
        Dictionary<Guid, List<IssuePageContentIssue>> existIssuePageContentIssues)
    {
        MainLanguage = mainLanguage;
        SiteProfile = siteProfile;
        ScanSiteStatus = scanSiteStatus;
        SiteContainerReferences = siteContainerReferences;
        ContentIssueProperties = contentIssueProperties;
        ExistContentIssues = existContentIssues;
        ExistIssuePages = existIssuePages;
        ExistIssuePageContentIssues = existIssuePageContentIssues;
        ContentIssues = [];
        IssuePages = [];
        IssuePageContentIssues = [];
        _foundContentKeys = new HashSet<string>(StringComparer.Ordinal);
        _foundPageKeys = new HashSet<string>(StringComparer.Ordinal);
        _foundLinkKeys = [];
        // With int.MaxValue the batch never counts as full, so nothing is written until a caller
        // sets a smaller size and a WriteBatchAsync callback.
        WriteBatchSize = int.MaxValue;
        // IgnoreVersion makes references that differ only by version count as the same content.
        AnalyzedContentReferences = new HashSet<ContentReference>(ContentReferenceComparer.IgnoreVersion);
        Throttle = ScanThrottle.None;
        ContentIssueTypes = [];
    }

    public string MainLanguage { get; }

    public SiteProfile SiteProfile { get; }

    public ScanSiteStatus ScanSiteStatus { get; }

    public HashSet<ContentReference> SiteContainerReferences { get; }

    /// <summary>
    /// Filters to SiteContainerReferences only when no external providers are set and the model
    /// type is known and unrelated to BlockData and MediaData. Otherwise, including a null
    /// ModelType, the input comes back unchanged. Where is lazy, so the set is read when the result
    /// is enumerated.
    /// </summary>
    public IEnumerable<ContentReference> ExcludeContentOutsideSite(ContentType contentType, IEnumerable<ContentReference> contentReferences)
    {
        bool CanBe(Type modelType, Type type)
        {
            // Checks both directions, so IContent counts as related to BlockData because IContent
            // is assignable from BlockData; such types are not filtered.
            return type.IsAssignableFrom(modelType) || modelType.IsAssignableFrom(type);
        }

        if (ExternalContentProviders == null
            && contentType.ModelType is { } type
            && !CanBe(type, typeof(BlockData))
            && !CanBe(type, typeof(MediaData)))
        {
            // Exclude content outside site for pages, since it can be shared among several sites.
            return contentReferences.Where(SiteContainerReferences.Contains);
        }

        return contentReferences;
    }

    public IEnumerable<ContentIssueProperty> ContentIssueProperties { get; }

    public Dictionary<Guid, Dictionary<Guid, ContentIssue>> ExistContentIssues { get; }

    public Dictionary<Guid, Dictionary<Guid, IssuePage>> ExistIssuePages { get; }

    public Dictionary<Guid, List<IssuePageContentIssue>> ExistIssuePageContentIssues { get; }
    public IEnumerable<IExternalContentProvider> ExternalContentProviders { get; set; }

    public Dictionary<string, ContentIssue> ContentIssues { get; }

    public Dictionary<string, IssuePage> IssuePages { get; }

    public Dictionary<(string PageKey, string LinkId), IssuePageContentIssue> IssuePageContentIssues { get; }

    public Func<Task> WriteBatchAsync { get; set; }

    public int WriteBatchSize { get; set; }

    public bool TryAddContentIssue(string key, ContentIssue contentIssue)
    {
        // Short-circuits: a repeated key returns false without touching ContentIssues. For
        // example, add "a" returns true, then after ClearBatch, add "a" returns false and is not
        // batched again.
        return _foundContentKeys.Add(key) && ContentIssues.TryAdd(key, contentIssue);
    }

    public void TryAddIssuePage(string key, IssuePage issuePage)
    {
        // Same rule as content issues, but the caller gets no result back.
        if (_foundPageKeys.Add(key))
        {
            IssuePages.TryAdd(key, issuePage);
        }
    }

    public void TryAddIssuePageContentIssue((string PageKey, string LinkId) key, IssuePageContentIssue issuePageContentIssue)
    {
        if (_foundLinkKeys.Add(key))
        {
            IssuePageContentIssues.TryAdd(key, issuePageContentIssue);
        }
    }

    public async Task WriteBatchIfFullAsync()
    {
        // Only the link count decides. With WriteBatchSize 500, adding the 500th link makes the
        // next call write.
        if (WriteBatchAsync != null && IssuePageContentIssues.Count >= WriteBatchSize)
        {
            await WriteBatchAsync();
        }
    }

    public void ClearBatch()
    {
        ContentIssues.Clear();
        IssuePages.Clear();
        IssuePageContentIssues.Clear();
    }

    public HashSet<ContentReference> AnalyzedContentReferences { get; }

    public IEnumerable<ContentUsage> ExternalContentUsages { get; set; }

    public ReferencesToContentCache ReferencesToContent { get; set; }

    public ContentOfContentTypeCache ContentOfContentType { get; set; }

    public RoutedImageUrlCache RoutedImageUrls { get; set; }

    public ScanThrottle Throttle { get; init; }

    public required ILogCollector Log { get; init; }

    public void CountItem(int value = 1)
    {
        // Adds to the shared SiteProfile total; the context keeps no count of its own.
        SiteProfile.TotalItems += value;
    }

    public ICollection<ContentIssueType> ContentIssueTypes { get; set; }

    public Exception AnalysisException { get; private set; }

    public void MarkAnalysisError(Exception exception)
    {
        // ??= keeps the first exception and ignores any later ones.
        AnalysisException ??= exception;
    }
}

/*
 * Works out, from what the database already holds and what the current scan found, which pages,
 * issues and page-issue links to insert, update or delete, without touching storage itself. The
 * constructor indexes stored rows by their string keys and sets aside repeated links. Each
 * PlanBatch call then sorts found items against those indexes and records every key it sees. State
 * builds up across calls: pages and issues inserted in an earlier batch are reused for later
 * links, and a key found twice is planned only once. PlanCleanup must run after the last batch,
 * because anything whose key was never recorded as found is planned for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

// Sync issues with the database
internal sealed class IssueSyncPlanner
{
    private readonly Guid _siteProfileId;
    /// <summary>
    /// Decides whether a found page is new, while the pages in _existingPagesByKey supply ids for
    /// links.
    /// </summary>
    private readonly HashSet<string> _existingPageKeys = new(StringComparer.Ordinal);
    private readonly Dictionary<string, IssuePage> _existingPagesByKey;
    /// <summary>
    /// Pages planned for insert in any batch so far, by key, so links in the same or a later batch
    /// can get the new ids.
    /// </summary>
    private readonly Dictionary<string, Guid> _insertedPageIds = new(StringComparer.Ordinal);

    /// <summary>
    /// Every stored issue per content key, duplicates included. PlanBatch takes the last copy's id,
    /// and cleanup can delete all copies together.
    /// </summary>
    private readonly Dictionary<string, List<ContentIssue>> _existingIssuesByKey = new(StringComparer.Ordinal);
    /// <summary>
    /// Only newly inserted issues are recorded here; found issues matched to stored rows are not,
    /// so their links fall back to the last stored copy in _existingIssuesByKey.
    /// </summary>
    private readonly Dictionary<string, Guid> _insertedIssueIds = new(StringComparer.Ordinal);

    /// <summary>
    /// Issue keys seen by PlanBatch so far; a stored key missing here when PlanCleanup runs marks
    /// an issue no longer found.
    /// </summary>
    private readonly HashSet<string> _foundIssueKeys = new(StringComparer.Ordinal);

    // Later copies of an already seen link.
    private readonly List<IssuePageContentIssue> _duplicateLinks = new();
    /// <summary>
    /// Stored links whose keys cannot be worked out never enter this map, so they are neither
    /// updated nor deleted.
    /// </summary>
    private readonly Dictionary<(string PageKey, string ContentKey), List<IssuePageContentIssue>> _existingLinksByKey = new();
    private readonly HashSet<(string PageKey, string ContentKey)> _foundLinkKeys = new();

    public IssueSyncPlanner(
        Guid siteDefinitionId,
        Guid siteProfileId,
        IReadOnlyDictionary<Guid, IssuePage> existingPages,
        IReadOnlyDictionary<Guid, ContentIssue> existingIssues,
        IEnumerable<IssuePageContentIssue> existingLinks)
    {
        _siteProfileId = siteProfileId;

        foreach (var page in existingPages.Values.Where(x => x.PageKey is not null))
        {
            _ = _existingPageKeys.Add(page.PageKey!);
        }

        _existingPagesByKey = IssueSynchronizer.ToFirstByKey(existingPages.Values, x => x.PageKey);

        foreach (var issue in existingIssues.Values)
        {
            // The key is rebuilt from the issue's fields, so stored rows are matched in the
            // current KeyBuilder format; the lookup below and the link keys further down both use
            // this rebuilt value.
            issue.ContentKey = KeyBuilder.ContentKey(siteDefinitionId, issue);
            if (!_existingIssuesByKey.TryGetValue(issue.ContentKey, out var matches))
            {
                matches = [];
                _existingIssuesByKey.Add(issue.ContentKey, matches);
            }
            matches.Add(issue);
        }

        // Repeats are judged by the id pair, not by key, and this check comes before keys are
        // filled in. Three rows for the same page and issue ids leave one kept and two queued for
        // deletion, even when their keys are unknown.
        var seenLinkIds = new HashSet<(Guid, Guid)>();
        foreach (var link in existingLinks)
        {
            if (!seenLinkIds.Add((link.IssuePageId, link.ContentIssueId)))
            {
                _duplicateLinks.Add(link);
                continue;
            }

            // Missing keys are filled in from the linked page or issue so older rows can still be
            // matched. The issue key comes from the loop above, so that loop must run first.
            if (link.PageKey is null && existingPages.TryGetValue(link.IssuePageId, out var page))
            {
                link.PageKey = KeyBuilder.PageKey(siteDefinitionId, page);
            }

            if (link.ContentKey is null && existingIssues.TryGetValue(link.ContentIssueId, out var issue))
            {
                link.ContentKey = issue.ContentKey;
            }

            if (link.PageKey is null || link.ContentKey is null)
            {
                continue;
            }

            if (!_existingLinksByKey.TryGetValue((link.PageKey, link.ContentKey), out var matches))
            {
                matches = [];
                _existingLinksByKey.Add((link.PageKey, link.ContentKey), matches);
            }
            matches.Add(link);
        }
    }

    /// <summary>
    /// Pages are handled first, then issues, then links, because links look up the ids that the
    /// first two loops give to new pages and issues.
    /// </summary>
    public IssueSyncBatch PlanBatch(
        IEnumerable<IssuePage> pages,
        IEnumerable<ContentIssue> issues,
        IEnumerable<IssuePageContentIssue> links)
    {
        var batch = new IssueSyncBatch();

        foreach (var page in pages)
        {
            // Pages without a key are never inserted, and stored pages are neither inserted nor
            // updated.
            if (page.PageKey is not null
                && !_existingPageKeys.Contains(page.PageKey)
                // Pages may belong to multiple articles, so only insert the first instance.
                && !_insertedPageIds.ContainsKey(page.PageKey))
            {
                // The id is assigned before saving so that links in this batch can point at the
                // page straight away.
                page.Id = Guid.NewGuid();
                page.SiteProfileId = _siteProfileId;
                _insertedPageIds.Add(page.PageKey, page.Id);
                batch.PagesToInsert.Add(page);
            }
        }

        foreach (var issue in issues)
        {
            // Keyless issues are ignored entirely: they are never inserted, updated or counted as
            // found.
            if (issue.ContentKey is null)
            {
                continue;
            }

            if (!_foundIssueKeys.Add(issue.ContentKey))
            {
                // Current scan finds the same problem twice.
                continue;
            }

            // The found issue takes the id of the last stored copy, so any update lands on that
            // row. It is queued only when ShouldUpdate holds for at least one stored copy;
            // otherwise nothing is written.
            if (_existingIssuesByKey.TryGetValue(issue.ContentKey, out var existingIssues))
            {
                // Pick latest duplicate
                var uniqueIssue = issue;
                uniqueIssue.Id = existingIssues[^1].Id;
                if (existingIssues.Any(existing => ShouldUpdate(existing, issue)))
                {
                    batch.IssuesToUpdate.Add(issue);
                }
                continue;
            }

            issue.Id = Guid.NewGuid();
            issue.SiteProfileId = _siteProfileId;
            _insertedIssueIds.Add(issue.ContentKey, issue.Id);
            batch.IssuesToInsert.Add(issue);
        }

        foreach (var link in links)
        {
            if (link.PageKey is null || link.ContentKey is null)
            {
                continue;
            }

            // The first link per key pair in the whole run wins; later ones, in this batch or in
            // later batches, are dropped.
            if (!_foundLinkKeys.Add((link.PageKey, link.ContentKey)))
            {
                continue;
            }

            // A stored link is rewritten only when its IsResolved differs, and the last differing
            // copy gives the id. For example, stored copies true then false and a found link with
            // true: the false copy is updated.
            if (_existingLinksByKey.TryGetValue((link.PageKey, link.ContentKey), out var existingLinks))
            {
                var updatable = existingLinks.LastOrDefault(
                    existing => existing.IsResolved != link.IsResolved);
                if (updatable is not null)
                {
                    link.Id = updatable.Id;
                    batch.LinksToUpdate.Add(link);
                }
                continue;
            }

            // Use the id of the attached page or issue, else look it up among the
            // inserted and existing ones.
            link.IssuePageId = link.IssuePage is { } issuePage && issuePage.Id != Guid.Empty
                ? issuePage.Id
                : FindPageId(link.PageKey);
            link.ContentIssueId = link.ContentIssue is { } contentIssue && contentIssue.Id != Guid.Empty
                ? contentIssue.Id
                : FindIssueId(link.ContentKey);

            // Links whose page or issue cannot be found stay detached and must not be inserted.
            if (link.IssuePageId != Guid.Empty && link.ContentIssueId != Guid.Empty)
            {
                batch.LinksToInsert.Add(link);
            }
        }

        return batch;
    }

    /// <summary>
    /// Deletes every link set aside as a repeat, plus all stored copies under link keys never
    /// found. Issues under keys never found are removed only when Created; all others stay. Calling
    /// this before every batch is planned would delete items not yet found.
    /// </summary>
    public IssueSyncCleanup PlanCleanup()
    {
        return new IssueSyncCleanup
        {
            LinksToDelete = _duplicateLinks
                .Concat(_existingLinksByKey
                    .Where(x => !_foundLinkKeys.Contains(x.Key))
                    .SelectMany(x => x.Value))
                .ToList(),
            // previously created issues that aren't deleted, but with status Created
            IssuesToDelete = _existingIssuesByKey
                .Where(x => !_foundIssueKeys.Contains(x.Key))
                .SelectMany(x => x.Value)
                .Where(x => x.Status == IssueStatus.Created)
                .ToList(),
        };
    }

    /// <summary>
    /// With no Open copy, true needs the generation type set on exactly one side. Stored null with
    /// found Created gives true, while Created on both sides gives false.
    /// </summary>
    private static bool ShouldUpdate(ContentIssue existing, ContentIssue found)
    {
        // Update only selected properties that may have changed
        if (existing.Status == IssueStatus.Open
            // re-tag existing manually created ones as automatically created
            || (found.GenerationType == IssueGenerationType.Created && existing.GenerationType is null)
            || (existing.GenerationType == IssueGenerationType.Created && found.GenerationType is null))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks first among pages inserted in this run, then among stored ones. Guid.Empty means not
    /// found, which keeps the link out of the insert list.
    /// </summary>
    private Guid FindPageId(string pageKey)
    {
        return _insertedPageIds.TryGetValue(pageKey, out var inserted)
            ? inserted
            : (_existingPagesByKey.TryGetValue(pageKey, out var existing) ? existing.Id : Guid.Empty);
    }

    /// <summary>
    /// The same lookup for issues, where the last stored copy per key supplies the id of any found
    /// issue that matched a stored row.
    /// </summary>
    private Guid FindIssueId(string contentKey)
    {
        return _insertedIssueIds.TryGetValue(contentKey, out var inserted)
            ? inserted
            : (_existingIssuesByKey.TryGetValue(contentKey, out var existing) ? existing[^1].Id : Guid.Empty);
    }
}

/// <summary>
/// Work for one PlanBatch call. New pages and issues in it already carry their new ids and site
/// profile id.
/// </summary>
internal sealed class IssueSyncBatch
{
    public List<IssuePage> PagesToInsert { get; } = [];
    public List<ContentIssue> IssuesToInsert { get; } = [];
    public List<ContentIssue> IssuesToUpdate { get; } = [];
    public List<IssuePageContentIssue> LinksToInsert { get; } = [];
    public List<IssuePageContentIssue> LinksToUpdate { get; } = [];
}

internal sealed class IssueSyncCleanup
{
    public List<IssuePageContentIssue> LinksToDelete { get; init; } = [];
    public List<ContentIssue> IssuesToDelete { get; init; } = [];
}

/*
 * Reconciles the issues found by a scan with those stored for the same site profile. Both sets are
 * matched by KeyBuilder.ContentKey, built with the profile's site definition ID. Stored issues
 * that are found again are updated unless they are NotFixed or Ignored; stored NotFixed issues
 * that are no longer found are deleted; found issues with no stored match are inserted. Inserts
 * and updates run one at a time, and the deletions follow in one bulk call.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal class ContentIssueSynchronizer
{
    private readonly IContentIssueRepository _contentIssueRepository;

    public ContentIssueSynchronizer(IContentIssueRepository contentIssueRepository)
    {
        _contentIssueRepository = contentIssueRepository;
    }

    public async Task SyncAsync(IssueScannerContext context)
    {
        // A profile whose Id is still the default Guid is skipped entirely, with no inserts,
        // updates or deletes.
        if (context.SiteProfile.Id == default)
        {
            return;
        }

        var contentIssues = context.ContentIssues;
        var existingContentIssuesForSite =
            context.ExistContentIssues.GetValueOrDefault(context.SiteProfile.Id)?.Values.ToList() ?? new List<ContentIssue>();

        var insertContentIssues = new List<ContentIssue>();
        var issuesToUpdate = new List<ContentIssue>();
        var issuesToDelete = new List<ContentIssue>();

        foreach (var existingContentIssue in existingContentIssuesForSite)
        {
            var contentKey = KeyBuilder.ContentKey(context.SiteProfile.SiteDefinitionId,
                existingContentIssue);

            if (contentIssues.TryGetValue(contentKey, out var newContentIssue))
            {
                // Stored NotFixed or Ignored rows are left untouched. A row with any other status
                // is overwritten by the fresh issue, including its Status.
                if (existingContentIssue is
                    {
                        Status: ContentIssueStatusCode.NotFixed
                        or ContentIssueStatusCode.Ignored
                    })
                {
                    continue;
                }

                issuesToUpdate.Add(newContentIssue);
                // Copies the stored Id onto the found issue so that UpdateByIdAsync targets the
                // existing row.
                newContentIssue.Id = existingContentIssue.Id;
            }
            else if (existingContentIssue.Status == ContentIssueStatusCode.NotFixed)
            {
                issuesToDelete.Add(existingContentIssue);
            }
        }

        foreach (var kvp in contentIssues)
        {
            // Runs a linear search for each found issue, so the cost grows with found times
            // stored. A found issue that matches any stored one, even a skipped NotFixed one, is
            // never inserted.
            if (!existingContentIssuesForSite.Any(x => KeyBuilder.ContentKey(context.SiteProfile.SiteDefinitionId, x) == kvp.Key))
            {
                insertContentIssues.Add(kvp.Value);
            }
        }

        foreach (var contentIssue in insertContentIssues)
        {
            await InsertContentIssueAsync(contentIssue, context.SiteProfile.Id);
        }

        foreach (var contentIssue in issuesToUpdate)
        {
            await UpdateContentIssueAsync(contentIssue);
        }

        await DeleteContentIssuesAsync(issuesToDelete);
    }

    private async Task InsertContentIssueAsync(ContentIssue contentIssue, Guid siteProfileId)
    {
        // A found issue without a SiteProfile object is skipped without error, even though
        // siteProfileId is passed in separately.
        if (!(contentIssue.SiteProfile?.Id).HasValue)
        {
            return;
        }

        contentIssue.SiteProfileId = siteProfileId;
        await _contentIssueRepository.InsertAsync(contentIssue, true);
    }

    private async Task UpdateContentIssueAsync(ContentIssue contentIssue)
    {
        // Only these named columns are passed to the update, so the stored row's SiteProfileId is
        // not part of it.
        var setValues = new Dictionary<string, object>
        {
            { "SourceContent", contentIssue.SourceContent },
            { "ContentTypeGuid", contentIssue.ContentTypeGuid },
            { "SourcePropertyName", contentIssue.SourcePropertyName },
            { "TargetPropertyName", contentIssue.TargetPropertyName },
            { "MainLanguage", contentIssue.MainLanguage },
            { "SuggestedText", contentIssue.SuggestedText },
            { "GenerationType", contentIssue.GenerationType },
            { "TranslatedFromLanguage", contentIssue.TranslatedFromLanguage },
            { "TranslatedFromText", contentIssue.TranslatedFromText },
            { "Status", contentIssue.Status }
        };

        await _contentIssueRepository.UpdateByIdAsync(contentIssue.Id, setValues);
    }

    private Task DeleteContentIssuesAsync(IEnumerable<ContentIssue> contentIssues)
    {
        return _contentIssueRepository.BulkDeleteAsync(contentIssues);
    }
}

/*
 * Turns the issues a scan has buffered into database writes for one site profile. A planner is
 * created once per profile from the pages, issues and links already stored for it. WriteBatchAsync
 * is called repeatedly to flush the buffered items through that planner, and FinishAsync flushes
 * the last batch and then deletes the links and issues the planner marks for cleanup. Every write
 * goes through RunAsync, which skips empty lists and wraps failures in a message naming the step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners
{
    internal class IssueSynchronizer
    {
        private readonly IContentIssueRepository _contentIssueRepository;
        private readonly IIssuePageRepository _issuePageRepository;
        private readonly IIssuePageContentIssueRepository _issuePageContentIssueRepository;

        public IssueSynchronizer(
            IContentIssueRepository contentIssueRepository,
            IIssuePageRepository issuePageRepository,
            IIssuePageContentIssueRepository issuePageContentIssueRepository)
        {
            _contentIssueRepository = contentIssueRepository;
            _issuePageRepository = issuePageRepository;
            _issuePageContentIssueRepository = issuePageContentIssueRepository;
        }

        /// <summary>
        /// Stored data is looked up by profile id; a profile with no entry gets empty collections,
        /// so the planner sees nothing as existing.
        /// </summary>
        public IssueSyncPlanner CreatePlanner(IssueScannerContext context)
        {
            var siteProfileId = context.SiteProfile.Id;

            return new IssueSyncPlanner(
                context.SiteProfile.SiteDefinitionId,
                siteProfileId,
                context.ExistIssuePages.GetValueOrDefault(siteProfileId) ?? new(),
                context.ExistContentIssues.GetValueOrDefault(siteProfileId) ?? new(),
                context.ExistIssuePageContentIssues.GetValueOrDefault(siteProfileId) ?? new());
        }

        // Runs the buffered items through the planner and writes the resulting batch.
        public async Task WriteBatchAsync(IssueScannerContext context, IssueSyncPlanner planner)
        {
            // A profile without an id writes nothing, but the buffers are still cleared so the
            // next batch doesn't repeat these items.
            if (context.SiteProfile.Id == Guid.Empty)
            {
                context.ClearBatch();
                return;
            }

            // Planning reads the buffers, so it must come before ClearBatch; because clearing
            // happens before the writes, a failed write still leaves the buffers empty.
            var batch = planner.PlanBatch(context.IssuePages.Values, context.ContentIssues.Values, context.IssuePageContentIssues.Values);
            context.ClearBatch();

            // Writes run one after another: pages and issues are inserted before the links that
            // pair them, and the first failure stops the remaining steps. Link updates write only
            // IsResolved.
            await RunAsync(batch.PagesToInsert, "Failed to add new issue pages", x => _issuePageRepository.BulkInsertAsync(x, includeId: true));
            await RunAsync(batch.IssuesToInsert, "Failed to add new content issues", x => _contentIssueRepository.BulkInsertAsync(x, includeId: true));
            await RunAsync(batch.IssuesToUpdate, "Failed to update the content issues", UpdateContentIssuesAsync);
            await RunAsync(batch.LinksToInsert, "Failed to add new issue page content issues", x => _issuePageContentIssueRepository.BulkInsertAsync(x));
            await RunAsync(batch.LinksToUpdate, "Failed to update the issue page content issue", x => _issuePageContentIssueRepository.BulkUpdateAsync(x, [y => y.IsResolved]));
        }

        public async Task FinishAsync(IssueScannerContext context, IssueSyncPlanner planner, CancellationToken cancellationToken)
        {
            // Cancellation is checked once here; after that, the final flush and cleanup run to
            // the end.
            cancellationToken.ThrowIfCancellationRequested();
            await WriteBatchAsync(context, planner);

            if (context.SiteProfile.Id == Guid.Empty)
            {
                return;
            }

            // Cleanup runs last and touches only links and issues - never pages.
            IssueSyncCleanup cleanup = planner.PlanCleanup();
            // Links are deleted before issues, so no remaining link refers to an issue removed in
            // the next step.
            await RunAsync(cleanup.LinksToDelete, "Failed to delete the issue page content issues", x => _issuePageContentIssueRepository.BulkDeleteAsync(x));
            await RunAsync(cleanup.IssuesToDelete, "Failed to delete the content issues", x => _contentIssueRepository.BulkDeleteAsync(x));
        }

        // First-wins map that skips null keys instead of throwing.
        internal static Dictionary<string, T> ToFirstByKey<T>(IEnumerable<T> items, Func<T, string> getKey)
        {
            // Ordinal keys are case-sensitive: for keys a, A, a the map holds two entries and
            // keeps the first a.
            var map = new Dictionary<string, T>(StringComparer.Ordinal);
            foreach (var item in items)
            {
                var key = getKey(item);
                if (key is not null)
                {
                    map.TryAdd(key, item);
                }
            }

            return map;
        }

        private static async Task RunAsync<T>(List<T> entities, string failureMessage, Func<List<T>, Task> write)
        {
            // An empty list makes no repository call. A failure becomes an
            // InvalidOperationException such as "Failed to add new content issues: <message>",
            // with the original as the inner exception.
            if (entities.Count == 0)
            {
                return;
            }

            try
            {
                await write(entities);
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException($"{failureMessage}: {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Bulk update of existing content issues that names the thirteen properties to write.
        /// </summary>
        private Task UpdateContentIssuesAsync(List<ContentIssue> contentIssues)
        {
            return _contentIssueRepository.BulkUpdateAsync(contentIssues, [
                update => update.SourceContent,
                update => update.TargetContentId,
                update => update.ContentTypeGuid,
                update => update.SourcePropertyName,
                update => update.TargetPropertyName,
                update => update.MainLanguage,
                update => update.GenerationType,
                update => update.TranslatedFromLanguage,
                update => update.TranslatedFromText,
                update => update.Status,
                update => update.ContentIssueType,
                update => update.SourcePropertyCombinationType,
                update => update.ProviderName]);
        }
    }
}

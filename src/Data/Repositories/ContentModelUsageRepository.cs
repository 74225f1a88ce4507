/*
 * Finds every content version that uses a given content type in one language and streams the
 * results as ContentUsage items. ListContentOfContentTypeAsync walks the provider map. The default
 * provider gets a lazy stream that runs four SQL searches in turn: pages, blocks, nested blocks
 * and, when the UI option is on, inline blocks. Each external provider is asked for its list at
 * once. Every SQL search goes through one shared paging loop, which passes the batched query
 * overloads a cursor taken from the LastID column of the previous batch and maps rows with
 * MapToContentUsage. Batch size and the pause between searches are read once from the options, and
 * query and provider failures are logged and skipped rather than thrown.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Linq;
using System.Text;
using Dorvatix.CMS.AiAssistant.ContentProviders;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using Dorvatix.CMS.AiAssistant.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Runtime.CompilerServices;
using EPiServer.Logging;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    /// <summary>
    /// All fields are set in the constructor, and each enumeration keeps its paging cursor in local
    /// variables.
    /// </summary>
    internal class ContentModelUsageRepository : RepositoryBase, IContentModelUsageRepository
    {
        /// <summary>
        /// Supplies the provider map that decides which providers are searched by SQL and which are
        /// asked directly.
        /// </summary>
        private IContentProviderManager _providerManager;
        /// <summary>
        /// Column names read from result rows; they must match the aliases used in the SQL text
        /// below.
        /// </summary>
        private const string ContentID = "ContentID";
        private const string WorkID = "WorkID";
        private const string LanguageBranch = "LanguageBranch";
        /// <summary>
        /// Present only in batched results, where it carries the paging cursor for the next query.
        /// </summary>
        private const string LastID = "LastID";
        /// <summary>
        /// Rows per query; null, zero or less turns paging off, so each search runs as one
        /// unbatched query.
        /// </summary>
        private readonly int? _batchSize;
        /// <summary>
        /// Pause in milliseconds between searches; null or zero means no pause.
        /// </summary>
        private readonly int? _queryInterval;

        /// <summary>
        /// Both option values are nullable ints copied once, so later changes to the options are
        /// not seen by this instance.
        /// </summary>
        public ContentModelUsageRepository(DorvatixOptions dorvatixOptions, IDbExecutor dbExecutor, IContentProviderManager providerManager) : base(dbExecutor)
        {
            _providerManager = providerManager;
            _batchSize = dorvatixOptions.AiAssistantOptions.ContentUsageQueryBatchSize;
            _queryInterval = dorvatixOptions.AiAssistantOptions.ContentUsageQueryInterval;
        }

        /// <summary>
        /// Reads all content of each given provider through ListContent. A provider that throws is
        /// logged and skipped, and the remaining providers are still read. An empty sequence gives
        /// an empty list.
        /// </summary>
        public virtual List<ContentUsage> ListExternalContentOfContentType(IEnumerable<IExternalContentProvider> externalContentProviders)
        {
            List<ContentUsage> result = new List<ContentUsage>();

            foreach (var provider in externalContentProviders)
            {
                try
                {
                    // ListContent's result is added as a whole, so a provider that throws adds
                    // nothing.
                    result.AddRange(provider.ListContent());
                }
                catch (Exception e)
                {
                    var errorMessage = $"Cannot scan content usage for the external provider {provider.Name}: {e.Message}";
                    // The null-conditional call skips collection when the service lookup yields
                    // null; the EPiServer logger below records the error either way.
                    ServiceLocator.Current.GetInstance<ILogCollector>()?.AppendLine(errorMessage);
                    LogManager.GetLogger(typeof(ContentModelUsageRepository)).Log(Level.Error, errorMessage, e);
                }
            }

            return result;
        }

        /// <summary>
        /// Comparing a null interval with zero is false, so no delay happens; a cancelled token
        /// ends the delay with an exception that reaches the enumerating caller.
        /// </summary>
        protected async Task WaitForNextQueryAsync(CancellationToken cancellationToken)
        {
            if (_queryInterval > 0)
            {
                // Wait for some time before fetching the next batch of records to prevent throttling
                await Task.Delay(_queryInterval.Value, cancellationToken);
            }
        }

        protected Task<DataTable> ListContentOfPageTypeAsync(ContentType contentType, string languageId, CancellationToken cancellationToken)
        {
            // Unbatched page search. DISTINCT is needed because joining tblPageLanguage by page ID
            // repeats each work row once for every language of the page.
            IDbDataParameter[] parameters = BuildDbParameters(new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            });

            // Locale can be empty for pages that are not translated.
            return DbExecutor.ExecuteQueryAsync(@"
SELECT DISTINCT
	tblPage.pkID as ContentID, 
	tblWorkPage.pkID as WorkID,
	tblWorkPage.Name,
	tblLanguageBranch.LanguageID AS LanguageBranch
FROM 
	tblWorkPage
INNER JOIN 
	tblPage ON tblWorkPage.fkPageID = tblPage.pkID
INNER JOIN 
	tblPageLanguage ON tblWorkPage.fkPageID=tblPageLanguage.fkPageID 
INNER JOIN
	tblLanguageBranch ON tblLanguageBranch.pkID=tblWorkPage.fkLanguageBranchID
WHERE
	tblPage.fkPageTypeID = @contentType
AND
    (tblLanguageBranch.LanguageID = '' OR tblLanguageBranch.LanguageID = @languageId)
", CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// Batched page search with keyset paging on tblWorkPage.pkID. Example: with batchSize 100
        /// and lastId 0, it returns the 100 lowest work IDs above 0 in ascending order. If the
        /// highest of them is 5120, every row carries LastID 5120, and the next call asks for pkID
        /// &gt; 5120.
        /// </summary>
        protected Task<DataTable> ListContentOfPageTypeAsync(ContentType contentType, string languageId, int? batchSize, int lastId, CancellationToken cancellationToken)
        {
            // A missing or non-positive batch size falls back to the single unbatched query, whose
            // result has no LastID column.
            if (!batchSize.HasValue || batchSize <= 0)
            {
                return ListContentOfPageTypeAsync(contentType, languageId, cancellationToken);
            }

            // {0} is where the TOP clause goes; the WHERE clause is appended after formatting so
            // the template stays shared.
            var sql = @"SELECT DISTINCT {0}
    tblPage.pkID as ContentID, 
    tblWorkPage.pkID as WorkID,
    tblLanguageBranch.LanguageID AS LanguageBranch
FROM 
    tblWorkPage
INNER JOIN 
    tblPage ON tblWorkPage.fkPageID = tblPage.pkID
INNER JOIN 
    tblPageLanguage ON tblWorkPage.fkPageID=tblPageLanguage.fkPageID 
INNER JOIN
    tblLanguageBranch ON tblLanguageBranch.pkID=tblWorkPage.fkLanguageBranchID";

            StringBuilder batchQuery = new StringBuilder();
            if (batchSize > 0)
            {
                // Rows are limited and ordered inside the TopRows CTE, so the window MAX in the
                // outer select covers only this batch.
                batchQuery.Append("WITH TopRows AS ( ");
                // The TOP count is formatted into the SQL text as an integer rather than bound as
                // a parameter.
                batchQuery.AppendLine(string.Format(sql, $"TOP {batchSize.ToString()} "));
                // ORDER BY together with TOP makes each batch the lowest IDs above the cursor;
                // without it, the next cursor could jump past rows that were never returned.
                batchQuery.Append(@"
WHERE
    tblWorkPage.pkID > @lastId
AND
	tblPage.fkPageTypeID = @contentType
AND
    (tblLanguageBranch.LanguageID = '' OR tblLanguageBranch.LanguageID = @languageId)
ORDER BY tblWorkPage.pkID
)
SELECT
    *,
    MAX(WorkID) OVER () AS LastID
FROM TopRows;");
            }

            else
            {
                batchQuery.AppendLine(string.Format(sql, string.Empty));
            }

            var parametersDictionary = new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            };

            if (batchSize > 0)
            {
                // lastId is bound only when the batched text, which references @lastId, has been
                // built.
                parametersDictionary.Add("lastId", lastId);
            }

            IDbDataParameter[] parameters = BuildDbParameters(parametersDictionary);

            // Locale can be empty for pages that are not translated.
            return DbExecutor.ExecuteQueryAsync(batchQuery.ToString(), CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// Unbatched block search over work versions that store at least one property whose
        /// definition belongs to the content type. DISTINCT collapses one row per matching property
        /// into one row per version.
        /// </summary>
        protected Task<DataTable> ListContentOfBlockTypeAsync(ContentType contentType, string languageId, CancellationToken cancellationToken)
        {
            IDbDataParameter[] parameters = BuildDbParameters(new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            });

            // Locale can be empty for blocks that are not translated.
            return DbExecutor.ExecuteQueryAsync(@"
SELECT DISTINCT
	tblWorkContent.fkContentID AS ContentID, 
	tblWorkContent.pkID AS WorkID,
    tblWorkContent.Name,
	tblLanguageBranch.LanguageID AS LanguageBranch
FROM 
	tblWorkContentProperty 
INNER JOIN
    tblPropertyDefinition ON tblWorkContentProperty.fkPropertyDefinitionID = tblPropertyDefinition.pkID
INNER JOIN
    tblWorkContent ON tblWorkContentProperty.fkWorkContentID = tblWorkContent.pkID
INNER JOIN
    tblLanguageBranch ON tblLanguageBranch.pkID = tblWorkContent.fkLanguageBranchID
WHERE
    tblPropertyDefinition.fkContentTypeID = @contentType
AND
    (tblLanguageBranch.LanguageID = '' OR tblLanguageBranch.LanguageID = @languageId)
", CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// Batched block search paged on tblWorkContent.pkID. It follows the same cursor scheme as
        /// the page search: each call returns up to batchSize versions above lastId, and the outer
        /// select stamps every row with the batch's highest WorkID.
        /// </summary>
        protected Task<DataTable> ListContentOfBlockTypeAsync(ContentType contentType, string languageId, int? batchSize, int lastId, CancellationToken cancellationToken)
        {
            if (!batchSize.HasValue || batchSize <= 0)
            {
                return ListContentOfBlockTypeAsync(contentType, languageId, cancellationToken);
            }

            // Name is not selected here; MapToContentUsage reads only the ID and language columns.
            var sql = @"SELECT DISTINCT {0}
    tblWorkContent.fkContentID AS ContentID, 
	tblWorkContent.pkID AS WorkID,
	tblLanguageBranch.LanguageID AS LanguageBranch
FROM 
	tblWorkContentProperty 
INNER JOIN
    tblPropertyDefinition ON tblWorkContentProperty.fkPropertyDefinitionID = tblPropertyDefinition.pkID
INNER JOIN
    tblWorkContent ON tblWorkContentProperty.fkWorkContentID = tblWorkContent.pkID
INNER JOIN
    tblLanguageBranch ON tblLanguageBranch.pkID = tblWorkContent.fkLanguageBranchID";

            StringBuilder batchQuery = new StringBuilder();
            if (batchSize > 0)
            {
                batchQuery.Append("WITH TopRows AS ( ");
                batchQuery.AppendLine(string.Format(sql, $"TOP {batchSize.ToString()} "));
                // Filtering on pkID > @lastId and ordering by the same key lets consecutive
                // batches follow each other without overlap.
                batchQuery.Append(@"
WHERE
    tblWorkContent.pkID > @lastId
AND
    tblPropertyDefinition.fkContentTypeID = @contentType
AND
    (tblLanguageBranch.LanguageID =  '' OR tblLanguageBranch.LanguageID = @languageId)
ORDER BY tblWorkContent.pkID
)
SELECT
    *,
    MAX(WorkID) OVER () AS LastID
FROM TopRows;
");
            }
            else
            {
                batchQuery.AppendLine(string.Format(sql, string.Empty));
            }

            var parametersDictionary = new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            };

            if (batchSize > 0)
            {
                parametersDictionary.Add("lastId", lastId);
            }

            IDbDataParameter[] parameters = BuildDbParameters(parametersDictionary);

            // Locale can be empty for pages that are not translated.
            return DbExecutor.ExecuteQueryAsync(batchQuery.ToString(), CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// List content that use blocks with nested blocks
        /// </summary>
        protected Task<DataTable> ListContentOfBlockTypeWithNestedBlockAsync(ContentType contentType, string languageId, CancellationToken cancellationToken)
        {
            // Unbatched nested search. The ScopeName of each stored property is matched by prefix
            // against scopes from dbo.GetScopedBlockProperties, and the index hint directs SQL
            // Server to the ScopeName index for that LIKE.
            IDbDataParameter[] parameters = BuildDbParameters(new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            });

            // Locale can be empty for blocks that are not translated.
            return DbExecutor.ExecuteQueryAsync(@"
SELECT DISTINCT
	WorkContent.fkContentID as ContentID, 
	WorkContent.pkID as WorkID,
	WorkContent.Name,
	LanguageBranch.LanguageID AS LanguageBranch
FROM tblWorkContentProperty as Property WITH(INDEX(IDX_tblWorkContentProperty_ScopeName))
INNER JOIN
    dbo.GetScopedBlockProperties(@contentType) as ScopedProperties ON Property.ScopeName LIKE (ScopedProperties.ScopeName + '%')
INNER JOIN
    tblWorkContent as WorkContent ON WorkContent.pkID = Property.fkWorkContentID
INNER JOIN
    tblLanguageBranch as LanguageBranch ON LanguageBranch.pkID=WorkContent.fkLanguageBranchID
WHERE
    (LanguageBranch.LanguageID = '' OR LanguageBranch.LanguageID = @languageId)
", CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// List content that use blocks with nested blocks
        /// </summary>
        protected Task<DataTable> ListContentOfBlockTypeWithNestedBlockAsync(ContentType contentType, string languageId, int? batchSize, int lastId, CancellationToken cancellationToken)
        {
            // Batched nested search. It builds its scope paths inline instead of calling the
            // database function, then pages on WorkContent.pkID like the other searches.
            if (!batchSize.HasValue || batchSize <= 0)
            {
                return ListContentOfBlockTypeWithNestedBlockAsync(contentType, languageId, cancellationToken);
            }

            // Recursive CTE of property scope paths. The anchor takes every property definition
            // whose type is the searched block type and gives it scope '.id.', or '.id(' for list
            // properties, at level 0. The recursive part prepends each property that holds such a
            // type. Example: definition 12 gives '.12.'; inside non-list property 7 it becomes
            // '.7.12.', and inside list property 7 it becomes '.7(0).12.'.
            StringBuilder batchQuery = new StringBuilder(@"
WITH ScopedProperties(ContentTypeID, PropertyDefinitionID, Scope, Level)
AS
(
	SELECT T1.pkID as ContentTypeID, tblPropertyDefinition.pkID as PropertyDefinitionID, 
        Scope = CASE WHEN IsList = 1 THEN
            Cast('.' + CAST(tblPropertyDefinition.pkID as VARCHAR) + '(' as varchar)
        ELSE
            Cast('.' + CAST(tblPropertyDefinition.pkID as VARCHAR) + '.' as varchar)
        END,
        0 as Level
	FROM tblPropertyDefinition
	INNER JOIN tblContentType AS T1 ON T1.pkID=tblPropertyDefinition.fkContentTypeID
	INNER JOIN tblPropertyDefinitionType ON tblPropertyDefinitionType.pkID = tblPropertyDefinition.fkPropertyDefinitionTypeID
	INNER JOIN tblContentType ON tblPropertyDefinitionType.fkContentTypeGUID = tblContentType.ContentTypeGUID
	WHERE tblContentType.pkID = @contentType
		
	UNION ALL

	SELECT T1.pkID as ContentTypeID, tblPropertyDefinition.pkID as PropertyDefinitionID, 
        Scope = CASE WHEN IsList = 1 THEN
            Cast('.' + CAST(tblPropertyDefinition.pkID as VARCHAR) + '(0)' + Scope as varchar )
        ELSE
            Cast('.' + CAST(tblPropertyDefinition.pkID as VARCHAR) + Scope as varchar)
        END,
        ScopedProperties.Level+1 as Level
	FROM tblPropertyDefinition
	INNER JOIN tblContentType AS T1 ON T1.pkID=tblPropertyDefinition.fkContentTypeID
	INNER JOIN tblPropertyDefinitionType ON tblPropertyDefinitionType.pkID = tblPropertyDefinition.fkPropertyDefinitionTypeID
	INNER JOIN tblContentType ON tblPropertyDefinitionType.fkContentTypeGUID = tblContentType.ContentTypeGUID
	INNER JOIN ScopedProperties ON ScopedProperties.ContentTypeID = tblContentType.pkID
),");

            batchQuery.Append(@"
TopRows AS (SELECT DISTINCT ");
            if (batchSize > 0)
            {
                batchQuery.Append($"TOP {batchSize.ToString()} ");
            }
            // A stored property matches when its ScopeName starts with one of the built paths, so
            // properties at any depth below a block property are found.
            batchQuery.Append(@"
	WorkContent.fkContentID as ContentID, 
	WorkContent.pkID as WorkID,
	LanguageBranch.LanguageID AS LanguageBranch
FROM tblWorkContentProperty as Property WITH(INDEX(IDX_tblWorkContentProperty_ScopeName))
INNER JOIN
    ScopedProperties ON Property.ScopeName LIKE (ScopedProperties.Scope + '%')
INNER JOIN
    tblWorkContent as WorkContent ON WorkContent.pkID = Property.fkWorkContentID
INNER JOIN
    tblLanguageBranch as LanguageBranch ON LanguageBranch.pkID=WorkContent.fkLanguageBranchID
WHERE
    (LanguageBranch.LanguageID = '' OR LanguageBranch.LanguageID = @languageId)
");

            // The batched tail adds the cursor filter and the ordering inside TopRows; the outer
            // select then adds LastID over the batch.
            batchQuery.Append(batchSize > 0 ? @"
AND
    WorkContent.pkID > @lastId
ORDER BY 
    WorkContent.pkID
)
SELECT
    *,
    MAX(WorkID) OVER () AS LastID
FROM TopRows;
" : @"
)
SELECT
    *
FROM TopRows;
");

            var parametersDictionary = new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            };

            if (batchSize > 0)
            {
                parametersDictionary.Add("lastId", lastId);
            }

            IDbDataParameter[] parameters = BuildDbParameters(parametersDictionary);

            // Locale can be empty for pages that are not translated.
            return DbExecutor.ExecuteQueryAsync(batchQuery.ToString(), CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// Unbatched inline search over tblInlineBlockUsage filtered by content type. ContentID and
        /// WorkID come straight from the usage row, and the work version supplies the name and
        /// language.
        /// </summary>
        protected Task<DataTable> ListContentOfBlockTypeInlineBlockAsync(ContentType contentType, string languageId, CancellationToken cancellationToken)
        {
            IDbDataParameter[] parameters = BuildDbParameters(new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            });

            // Locale can be empty for blocks that are not translated.
            return DbExecutor.ExecuteQueryAsync(@"
SELECT DISTINCT
    tblInlineBlockUsage.fkContentID as ContentID, 
    tblInlineBlockUsage.fkWorkContentID as WorkID,
    tblWorkContent.Name,
    tblLanguageBranch.LanguageID AS LanguageBranch
FROM tblInlineBlockUsage
INNER JOIN
    tblWorkContent ON tblInlineBlockUsage.fkWorkContentID = tblWorkContent.pkID
INNER JOIN
    tblLanguageBranch ON tblLanguageBranch.pkID = tblWorkContent.fkLanguageBranchID
WHERE 
    tblInlineBlockUsage.fkContentTypeID = @contentType
AND
    (tblLanguageBranch.LanguageID = '' OR tblLanguageBranch.LanguageID = @languageId)
", CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// Batched inline search that filters and orders on tblInlineBlockUsage.pkID, the usage row
        /// key, and also returns that key in a pkID column, whose batch maximum is the LastID.
        /// </summary>
        protected Task<DataTable> ListContentOfBlockTypeInlineBlockAsync(ContentType contentType, string languageId, int? batchSize, int lastId, CancellationToken cancellationToken)
        {
            if (!batchSize.HasValue || batchSize <= 0)
            {
                return ListContentOfBlockTypeInlineBlockAsync(contentType, languageId, cancellationToken);
            }

            // Unlike the other templates, this one already ends in its WHERE clause, so the
            // batched tail continues with AND.
            var sql = @"SELECT DISTINCT {0}
    tblInlineBlockUsage.pkID,
    tblInlineBlockUsage.fkContentID as ContentID, 
    tblInlineBlockUsage.fkWorkContentID as WorkID,
    tblLanguageBranch.LanguageID AS LanguageBranch
FROM tblInlineBlockUsage
INNER JOIN
    tblWorkContent ON tblInlineBlockUsage.fkWorkContentID = tblWorkContent.pkID
INNER JOIN
    tblLanguageBranch ON tblLanguageBranch.pkID = tblWorkContent.fkLanguageBranchID
WHERE
     tblInlineBlockUsage.fkContentTypeID = @contentType
AND
    (tblLanguageBranch.LanguageID = '' OR tblLanguageBranch.LanguageID = @languageId)";

            StringBuilder batchQuery = new StringBuilder();
            if (batchSize > 0)
            {
                batchQuery.Append("WITH TopRows AS ( ");
                batchQuery.AppendLine(string.Format(sql, $"TOP {batchSize.ToString()} "));

                batchQuery.Append(@"
AND
    tblInlineBlockUsage.pkID > @lastId
ORDER BY 
    tblInlineBlockUsage.pkID
)
SELECT
    *,
    MAX(pkID) OVER () AS LastID
FROM TopRows;");
            }
            else
            {
                batchQuery.AppendLine(string.Format(sql, string.Empty));
            }

            var parametersDictionary = new Dictionary<string, object>
            {
                { "contentType", contentType.ID },
                { "languageId", languageId }
            };

            if (batchSize > 0)
            {
                parametersDictionary.Add("lastId", lastId);
            }

            IDbDataParameter[] parameters = BuildDbParameters(parametersDictionary);

            // Locale can be empty for pages that are not translated.
            return DbExecutor.ExecuteQueryAsync(batchQuery.ToString(), CommandType.Text, parameters, cancellationToken);
        }

        protected bool IsInlineBlockEnabled(UIOptions uiOptions)
        {
            // The property is looked up by name through reflection, so this works whether or not
            // the UIOptions type exposes it. A missing property or a non-bool value counts as off.
            var inlineBlocksInContentAreaEnabledProperty = uiOptions.GetType().GetProperty("InlineBlocksInContentAreaEnabled");

            if (inlineBlocksInContentAreaEnabledProperty == null)
                return false;

            if (inlineBlocksInContentAreaEnabledProperty.GetValue(uiOptions) is bool boolVal)
            {
                return boolVal;
            }

            return false;
        }

        /// <summary>
        /// Runs the four searches one after another for the default provider and yields results as
        /// they arrive. Nothing is queried until the caller starts enumerating, and each search
        /// starts only once the previous one is exhausted. The five-argument overloads are passed
        /// as the delegate, so every search goes through the paging loop.
        /// </summary>
        protected async IAsyncEnumerable<ContentUsage> GetListContentOfContentTypeAsync(ContentType contentType, string languageId, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (var usage in GetListContentOfContentTypeAsync(ListContentOfPageTypeAsync, contentType, languageId, _batchSize, cancellationToken))
            {
                yield return usage;
            }

            // This pause sits between searches only; batches within one search are fetched back to
            // back.
            await WaitForNextQueryAsync(cancellationToken);

            await foreach (var usage in GetListContentOfContentTypeAsync(ListContentOfBlockTypeAsync, contentType, languageId, _batchSize, cancellationToken))
            {
                yield return usage;
            }

            await WaitForNextQueryAsync(cancellationToken);

            await foreach (var usage in GetListContentOfContentTypeAsync(ListContentOfBlockTypeWithNestedBlockAsync, contentType, languageId, _batchSize, cancellationToken))
            {
                yield return usage;
            }

            // UIOptions is resolved on each enumeration, and the inline search runs only when
            // inline blocks in content areas are switched on.
            if (IsInlineBlockEnabled(ServiceLocator.Current.GetRequiredService<UIOptions>()))
            {
                await foreach (var usage in GetListContentOfContentTypeAsync(ListContentOfBlockTypeInlineBlockAsync, contentType, languageId, _batchSize, cancellationToken))
                {
                    yield return usage;
                }

                await WaitForNextQueryAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Paging loop shared by all searches. It starts with cursor 0, yields each mapped row,
        /// then takes the next cursor from LastID. Example: with batchSize 100 and batches of 100,
        /// 100 and 37 rows, it makes three queries and stops because 37 &lt; 100. With a null,
        /// zero or negative batchSize, the query runs once.
        /// </summary>
        protected async IAsyncEnumerable<ContentUsage> GetListContentOfContentTypeAsync(Func<ContentType, string, int?, int, CancellationToken, Task<DataTable>> listContentUsageOfContentTypeAsync, ContentType contentType, string languageId, int? batchSize = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            int lastId = 0;
            while (true)
            {
                DataTable contentUsages = null;
                try
                {
                    // The whole batch is awaited before any row is yielded, so memory grows with
                    // batchSize, or with the full result when unbatched.
                    contentUsages = await listContentUsageOfContentTypeAsync(contentType, languageId, batchSize, lastId, cancellationToken);
                }
                catch (Exception ex)
                {
                    // A failed query leaves contentUsages null and ends this search after logging,
                    // while the remaining searches still run. A cancellation raised by the query
                    // is caught here too and logged like any other error.
                    var errorMessage = $"Cannot get of content usages of the content type {contentType.Name} ({contentType.ID}): {ex.Message}";
                    ServiceLocator.Current.GetInstance<ILogCollector>()?.AppendLine(errorMessage);
                    LogManager.GetLogger(typeof(ContentModelUsageRepository)).Log(Level.Error, errorMessage, ex);
                }

                // An empty batch also ends paging, which covers totals that are an exact multiple
                // of batchSize: 200 rows at 100 per batch take a third, empty query.
                if (contentUsages == null || contentUsages.Rows.Count == 0)
                {
                    yield break;
                }

                foreach (DataRow row in contentUsages.Rows)
                {
                    // Checked per row because the batch is already in memory, and a large batch
                    // would otherwise keep yielding after cancellation.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Rows without IDs map to null and are skipped, but they still count toward
                    // the batch-size check below.
                    var usage = MapToContentUsage(row);
                    if (usage != null)
                    {
                        yield return usage;
                    }
                }

                // Every row of a batch carries the same LastID, so reading it from the last row is
                // enough. Unbatched results lack the column and leave the cursor unchanged.
                DataRow lastRow = contentUsages.Rows[contentUsages.Rows.Count - 1];
                if (lastRow.Table.Columns.Contains(LastID))
                {
                    lastId = Convert.ToInt32(lastRow[LastID]);
                }

                // Comparing with a null, zero or negative batchSize is false, so the unbatched case
                // falls through to the next check.
                if (contentUsages.Rows.Count < batchSize)
                {
                    yield break;
                }

                if (!batchSize.HasValue || batchSize <= 0)
                {
                    yield break;
                }

                contentUsages = null;
            }
        }

        /// <summary>
        /// Provider callbacks run synchronously during Iterate. The default provider adds a lazy
        /// stream, while each external provider's ListContentOfContentType runs right away, before
        /// any SQL result is yielded. Output order is all default-provider usages first, then
        /// external ones in map order.
        /// </summary>
        public async IAsyncEnumerable<ContentUsage> ListContentOfContentTypeAsync(ContentType contentType, string languageId, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // List content by provider
            var asyncResults = new List<IAsyncEnumerable<ContentUsage>>();
            var syncResults = new List<IList<ContentUsage>>();

            _providerManager.ProviderMap.Iterate(contentProvider =>
            {
                // Cancellation is checked between providers only; the external list call itself is
                // not given the token.
                cancellationToken.ThrowIfCancellationRequested();

                if (contentProvider.IsDefaultProvider)
                {
                    // Default provider
                    asyncResults.Add(GetListContentOfContentTypeAsync(contentType, languageId, cancellationToken));
                }
                else
                {
                    // External providers
                    syncResults.Add(contentProvider.ListContentOfContentType(contentType));
                }
            });

            // Get all usages of a block type from the default provider.
            foreach (IAsyncEnumerable<ContentUsage> listUsage in asyncResults)
            {
                // WithCancellation hands the token to the enumerator; the stream already carries
                // the same token from when it was created.
                await foreach (ContentUsage usage in listUsage.WithCancellation(cancellationToken))
                {
                    yield return usage;
                }
            }

            // Get all usages of a block type from other external providers.
            foreach (IList<ContentUsage> listUsage in syncResults)
            {
                // External lists were fully built during Iterate, so these are plain in-memory
                // loops.
                foreach (ContentUsage usage in listUsage)
                {
                    yield return usage;
                }
            }
        }

        /// <summary>
        /// Turns one result row into a ContentUsage whose ContentReference pairs the content ID
        /// with the work ID. A DBNull in either column converts to an empty string and yields null,
        /// which the paging loop drops.
        /// </summary>
        protected static ContentUsage MapToContentUsage(DataRow dataRow)
        {
            // If ContentID or WorkID is empty, it is built-in blocks. We don't want to include them.
            var contentID = dataRow[ContentID].ToString();
            var workID = dataRow[WorkID].ToString();
            // Only non-empty IDs reach int.Parse below, which expects integer text within int
            // range.
            if (string.IsNullOrEmpty(contentID) || string.IsNullOrEmpty(workID))
            {
                return null;
            }

            // Trailing spaces in the stored language value are removed, so 'sv  ' becomes 'sv'.
            return new ContentUsage
            {
                ContentLink = new ContentReference(int.Parse(contentID), int.Parse(workID)),
                LanguageBranch = dataRow[LanguageBranch].ToString()?.TrimEnd()
            };
        }
    }
}

/*
 * Finds, per language branch, which content items use given content types. It runs SQL against the
 * CMS tables for the default content provider and asks every other provider directly.
 * ListContentOfContentTypeAsync is the entry point: it sorts all known content types once into
 * page, media, block, local-block and other id sets. For the requested type's kind it queries the
 * whole id set and stores every row in a per-language cache keyed by type id. Later calls for that
 * kind and language read only from the cache until RemoveContentUsageCache drops it, and query
 * failures are logged and give an empty result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;
using Dorvatix.CMS.AiAssistant.ContentProviders;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    /// <summary>
    /// Lists content that uses content types, caching the results per language branch.
    /// </summary>
    internal class ContentModelUsageRepositorySlim : RepositoryBase, IContentModelUsageRepository
    {
        /// <summary>
        /// Used only by the public listing method to decide which providers get the SQL-backed scan
        /// and which are asked directly.
        /// </summary>
        private readonly IContentProviderManager _providerManager;
        /// <summary>
        /// Read only to find the invariant branch; see GetInvariantLanguageBranchId.
        /// </summary>
        private readonly ILanguageBranchRepository _languageBranchRepository;
        private LocalBlockDetector _localBlockDetector;
        /// <summary>
        /// Counts failed queries, so a scan can tell whether its rows are complete.
        /// </summary>
        private int _queryFailures;

        /// <summary>
        /// Column aliases written into the SQL texts and read back by MapToContentUsage and the row
        /// loop, so query texts and these names must stay in step.
        /// </summary>
        private const string _contentId = "ContentID";
        private const string _contentTypeId = "ContentTypeID";

        /// <summary>
        /// One cache per language branch, keyed by <c>languageBranchId</c>.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>> _languagePageContentUsages;

        /// <summary>
        /// Media is language-neutral, so its cache is keyed by the invariant language branch.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>> _languageMediaContentUsages;

        /// <summary>
        /// Blocks have their own cache because up to four different queries fill it, all
        /// deduplicated against the same per-type HashSet; as in the other caches, the outer key is
        /// the language branch id, the inner key is the content type id, and the List keeps usages
        /// in the order first seen.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>> _languageBlockContentUsages;
        /// <summary>
        /// Holds every type whose base kind is not page, media or block, keyed and deduplicated
        /// like the other caches.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>> _languageOtherContentUsages;

        /// <summary>
        /// Null means either not looked up yet or no invariant branch exists; the flag on the next
        /// line tells these apart so a missing branch is not looked up again.
        /// </summary>
        private int? _invariantLanguageBranchId;
        private bool _invariantLanguageBranchResolved;

        /// <summary>
        /// These five sets stay null until LoadTypedContentTypes runs and are then fixed for the
        /// instance's lifetime, because that method returns early once all five are set.
        /// </summary>
        private HashSet<int> _pageTypeIds;
        private HashSet<int> _mediaTypeIds;
        private HashSet<int> _blockTypeIds;
        private HashSet<int> _localBlockTypeIds;
        private HashSet<int> _otherContentTypeIds;

        public ContentModelUsageRepositorySlim(
            IDbExecutor dbExecutor,
            IContentProviderManager providerManager,
            ILanguageBranchRepository languageBranchRepository,
            LocalBlockDetector localBlockDetector)
            : base(dbExecutor)
        {
            _providerManager = providerManager;
            _languageBranchRepository = languageBranchRepository;
            _localBlockDetector = localBlockDetector;
            // The four caches start empty; a per-language entry is created the first time a kind
            // is queried for that branch.
            _languagePageContentUsages = new Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>>();
            _languageMediaContentUsages = new Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>>();
            _languageBlockContentUsages = new Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>>();
            _languageOtherContentUsages = new Dictionary<int, Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>>();
        }

        /// <inheritdoc />
        public virtual List<ContentUsage> ListExternalContentOfContentType(
            IEnumerable<IExternalContentProvider> externalContentProviders)
        {
            var results = new List<ContentUsage>();

            // Each provider is called in its own try, so a failing provider is logged and skipped
            // while the rest still contribute; the result then holds only the content of providers
            // that succeeded.
            foreach (var provider in externalContentProviders)
            {
                try
                {
                    results.AddRange(provider.ListContent());
                }
                catch (Exception ex)
                {
                    var message =
                        $"Cannot scan content usage for the external provider {provider.Name}: {ex.Message}";

                    // The message goes to the add-on's log collector, when one is resolved, and to
                    // the CMS logger with the exception attached.
                    ServiceLocator.Current.GetInstance<ILogCollector>()?.AppendLine(message);
                    LogManager.GetLogger(typeof(ContentModelUsageRepositorySlim)).Error(message, ex);
                }
            }

            return results;
        }

        /// <inheritdoc />
        public void RemoveContentUsageCache(int languageBranchId)
        {
            // Page, block and other caches are per language, so only the given branch is dropped.
            _languagePageContentUsages.Remove(languageBranchId);

            // Media is always cached under the invariant branch, so any call clears the whole
            // media cache; without an invariant branch no media cache can have been created and
            // nothing is removed.
            var invariantLanguageBranchId = GetInvariantLanguageBranchId();
            if (invariantLanguageBranchId is { } invariantBranchId)
                _languageMediaContentUsages.Remove(invariantBranchId);

            _languageBlockContentUsages.Remove(languageBranchId);
            _languageOtherContentUsages.Remove(languageBranchId);
        }

        protected int? GetInvariantLanguageBranchId()
        {
            // The flag is set before the lookup, so the repository is queried at most once per
            // instance, even when no invariant branch exists and the result stays null.
            if (!_invariantLanguageBranchResolved)
            {
                _invariantLanguageBranchResolved = true;
                // The invariant branch is recognised by an empty or whitespace language id; if
                // several match, the first one listed wins.
                var invariant = _languageBranchRepository.ListAll().FirstOrDefault(x => string.IsNullOrWhiteSpace(x.LanguageID));
                _invariantLanguageBranchId = invariant?.ID;

                // The warning is written only on the first resolution, since later calls return
                // the stored value without reaching this code.
                if (!_invariantLanguageBranchId.HasValue)
                {
                    LogManager.GetLogger(typeof(ContentModelUsageRepositorySlim)).Warning(
                        "The invariant language branch is not configured; media usage scanning is skipped.");
                }
            }

            return _invariantLanguageBranchId;
        }

        protected void LoadTypedContentTypes(IEnumerable<ContentType> contentTypes)
        {
            // Only the first call classifies; later calls ignore their argument, so the sets
            // always reflect the content types passed the first time.
            if (_pageTypeIds is not null &&
                _mediaTypeIds is not null &&
                _blockTypeIds is not null &&
                _localBlockTypeIds is not null &&
                _otherContentTypeIds is not null)
            {
                return;
            }

            _pageTypeIds = [];
            _mediaTypeIds = [];
            _blockTypeIds = [];
            _localBlockTypeIds = [];
            _otherContentTypeIds = [];

            foreach (var contentType in contentTypes)
            {
                // Each type falls into exactly one base bucket by its kind; anything that is not a
                // page, media or block goes to the other set.
                switch (contentType.ToBaseContentType())
                {
                    case BaseContentType.Page:
                        _pageTypeIds.Add(contentType.ID);
                        break;
                    case BaseContentType.Media:
                        _mediaTypeIds.Add(contentType.ID);
                        break;
                    case BaseContentType.Block:
                        _blockTypeIds.Add(contentType.ID);
                        // Local block types stay in the block set as well, so they are covered
                        // both by the general block queries and by the nested-block query.
                        if (_localBlockDetector.IsUsedAsLocalBlock(contentType.ModelType))
                        {
                            _localBlockTypeIds.Add(contentType.ID);
                        }

                        break;
                    default:
                        _otherContentTypeIds.Add(contentType.ID);
                        break;
                }
            }
        }

        // ===================== SQL helpers =====================

        /// <summary>
        /// Finds content that uses the given content type, getting the content types in the provided language branch.
        /// </summary>
        /// <param name="contentTypeIds">List of content types.</param>
        /// <param name="languageBranchId">The language branch.</param>
        protected Task<DataTable> ListContentOfContentTypesAsync(
            HashSet<int> contentTypeIds,
            int languageBranchId,
            CancellationToken cancellationToken)
        {
            // BuildSqlWhereIn returns the IN condition text together with its named parameters;
            // the language id is added to that same collection so everything is turned into
            // database parameters in one step.
            var inClause = BuildSqlWhereIn("c.fkContentTypeID", contentTypeIds, out var filterSqlParameters);

            // Content of the given types that has a language row in the requested branch; DISTINCT
            // keeps one row per content and type even if the join matches several rows. Example:
            // content 42 of type 3 with a row in branch 1, asked for branch 1, gives the single
            // row (42, 3).
            var sql =
                $"""

                 SELECT DISTINCT
                     c.pkID AS {_contentId},
                     c.fkContentTypeID as {_contentTypeId}
                 FROM tblContent c
                 INNER JOIN tblContentLanguage cl
                     ON c.pkID = cl.fkContentID
                 WHERE
                     fkLanguageBranchID = @languageBranchId
                 AND
                     {inClause}

                 """;

            filterSqlParameters.Add("languageBranchId", languageBranchId);

            var parameters = BuildDbParameters(filterSqlParameters);

            return DbExecutor.ExecuteQueryAsync(sql, CommandType.Text, parameters, cancellationToken);
        }

        /// <summary>
        /// Finds blocks instantiated on content, getting content that uses the specified block types in the given language branch.
        /// </summary>
        /// <param name="contentTypeIds">List of content types.</param>
        /// <param name="languageBranchId">The language branch.</param>
        protected Task<DataTable> ListContentOfBlockTypesAsync(
            HashSet<int> contentTypeIds,
            int languageBranchId,
            CancellationToken cancellationToken)
        {
            // The filter is on the property definition's content type, so a row means the content
            // has a property value whose definition belongs to one of these types, and the
            // returned type id is the definition's type, not the content's.
            var inClause = BuildSqlWhereIn("pd.fkContentTypeID", contentTypeIds, out var filterSqlParameters);

            var sql =
                $"""

                 SELECT DISTINCT
                     cp.fkContentID AS {_contentId},
                     pd.fkContentTypeID as {_contentTypeId}
                 FROM tblContentProperty cp
                 INNER JOIN tblPropertyDefinition pd
                     ON cp.fkPropertyDefinitionID = pd.pkID
                 INNER JOIN tblContentLanguage cl
                     ON cp.fkContentID = cl.fkContentID
                 WHERE
                     cl.fkLanguageBranchID = @languageBranchId
                 AND
                     {inClause}

                 """;

            filterSqlParameters.Add("languageBranchId", languageBranchId);

            var parameters = BuildDbParameters(filterSqlParameters);

            return DbExecutor.ExecuteQueryAsync(sql, CommandType.Text, parameters, cancellationToken);
        }

        protected Task<DataTable> ListContentOfBlockTypeWithNestedBlockAsync(
            HashSet<int> contentTypeIds,
            int languageBranchId,
            CancellationToken cancellationToken)
        {
            // Force a full scan of the composite index with one iteration for the scalar function per block type:
            // https://stackoverflow.com/a/30645781

            var blockTypeIdList = contentTypeIds.ToList();
            // One VALUES row per block type, each with its own parameter. For ids {7, 9} this
            // gives "(@__p0),(@__p1)" with __p0 = 7 and __p1 = 9. An empty set would leave VALUES
            // without rows, so at least one id is needed, which the local-block guard in the
            // caller ensures.
            var valueRows = string.Join(",", blockTypeIdList.Select((_, i) => $"(@__p{i})"));

            // Each block type is expanded by dbo.GetScopedProperties into scope names, and any
            // working-version property whose ScopeName starts with one of them matches. Each row
            // carries the containing content and the matched block type id, and the language is
            // filtered on the working version's branch rather than on tblContentLanguage.
            var sql =
                $"""

                DECLARE @BlockTypes TABLE (BlockTypeID INT);
                INSERT INTO @BlockTypes VALUES {valueRows};

                SELECT DISTINCT 
                    wc.fkContentID AS ContentID,
                    bt.BlockTypeID AS ContentTypeID
                FROM @BlockTypes AS bt
                CROSS APPLY dbo.GetScopedProperties(bt.BlockTypeID) AS ScopedProperties
                INNER JOIN tblWorkContentProperty AS Property WITH (INDEX(IDX_tblWorkContentProperty_ScopeName))
                    ON Property.ScopeName LIKE ScopedProperties.ScopeName + '%'
                INNER JOIN tblWorkContent AS wc
                    ON wc.pkID = Property.fkWorkContentID
                INNER JOIN tblContent c
                    ON c.pkID = wc.fkContentID
                INNER JOIN
                    tblLanguageBranch as lb ON lb.pkID = wc.fkLanguageBranchID
                WHERE
                    lb.pkID = @languageBranchId

                """;

            // Parameters are added in list order, so __p{i} matches the i-th VALUES row built
            // above.
            var parameters = new Dictionary<string, object> { { "languageBranchId", languageBranchId } };
            for (var i = 0; i < blockTypeIdList.Count; i++)
            {
                parameters.Add($"__p{i}", blockTypeIdList[i]);
            }

            var filterSqlParameters = BuildDbParameters(parameters);

            return DbExecutor.ExecuteQueryAsync(sql, CommandType.Text, filterSqlParameters, cancellationToken);
        }

        protected Task<DataTable> ListContentOfBlockTypeInlineBlockAsync(
            HashSet<int> contentTypeIds,
            int languageBranchId,
            CancellationToken cancellationToken)
        {
            // Same shape as the other queries but over tblInlineBlockUsage, so each row is a
            // content item holding an inline block of one of the types, with the block type id as
            // the returned type.
            var inClause = BuildSqlWhereIn("ibu.fkContentTypeID", contentTypeIds, out var filterSqlParameters);

            var sql =
                $"""

                 SELECT DISTINCT
                     ibu.fkContentID AS {_contentId}, 
                     ibu.fkContentTypeID AS {_contentTypeId}
                 FROM tblInlineBlockUsage ibu
                 INNER JOIN tblContentLanguage cl
                     ON ibu.fkContentID = cl.fkContentID
                 WHERE 
                 	cl.fkLanguageBranchID = @languageBranchId
                 AND
                     {inClause}

                 """;

            filterSqlParameters.Add("languageBranchId", languageBranchId);

            var parameters = BuildDbParameters(filterSqlParameters);

            return DbExecutor.ExecuteQueryAsync(sql, CommandType.Text, parameters, cancellationToken);
        }

        // ===================== Inline-block enablement =====================

        /// <summary>
        /// Reads the <c>InlineBlocksInContentAreaEnabled</c> option by reflection.
        /// Returns <c>false</c> when the option is missing, which disables the inline-block scan.
        /// </summary>
        protected bool IsInlineBlockEnabled(UIOptions uiOptions)
        {
            // Reflection lets this run whether or not the installed CMS version has the property
            // on UIOptions.
            var value = uiOptions
                .GetType()
                .GetProperty("InlineBlocksInContentAreaEnabled")
                ?.GetValue(uiOptions);

            // The pattern matches only a boxed bool true, so null from a missing property or any
            // non-bool value gives false.
            return value is true;
        }

        protected static ContentUsage MapToContentUsage(DataRow dataRow)
        {
            // A DBNull id turns into an empty string, and the row is then skipped by returning
            // null; a non-numeric id would make int.Parse throw. Example: ContentID 42 gives a
            // usage whose ContentLink is ContentReference(42), with only the id set.
            var contentId = dataRow[_contentId].ToString();

            if (string.IsNullOrEmpty(contentId))
                return null;

            return new ContentUsage
            {
                ContentLink = new ContentReference(int.Parse(contentId))
            };
        }

        protected async IAsyncEnumerable<ContentUsage> GetListContentOfContentTypeAsync(
            ContentType contentType,
            IEnumerable<ContentType> contentTypes,
            int languageBranchId,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Classification runs first, so the five sets copied below are never null here.
            LoadTypedContentTypes(contentTypes);

            var pageTypeIds = _pageTypeIds;
            var mediaTypeIds = _mediaTypeIds;
            var blockTypeIds = _blockTypeIds;
            var localBlockTypeIds = _localBlockTypeIds;
            var otherContentTypeIds = _otherContentTypeIds;

            var type = contentType.ToBaseContentType();

            // Every branch follows one pattern: if this language already has a cache for the kind,
            // answer from it alone; otherwise query all ids of the kind, fill a new cache while
            // yielding the requested type's usages, and register it once read without failure.
            if (type == BaseContentType.Page && pageTypeIds.Count > 0)
            {
                // A present language key means this kind was already queried for the branch; a
                // type id missing inside it means that query found no content of the type, so
                // nothing is yielded.
                if (_languagePageContentUsages.TryGetValue(languageBranchId, out var contentUsageOfContentTypes))
                {
                    if (!contentUsageOfContentTypes.TryGetValue(contentType.ID, out var cached))
                        yield break;

                    foreach (var contentUsage in cached.ContentUsages)
                        yield return contentUsage;

                    yield break;
                }

                // The cache is registered once the query has been read completely without failure,
                // so a later call for any type of this kind and language reads it instead of
                // querying again.
                contentUsageOfContentTypes = new Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>();
                var queryFailuresBefore = _queryFailures;

                // The query covers every page type id, not only the requested one, so one database
                // round trip fills the cache for all page types in this branch.
                await foreach (var (typeId, usage) in GetListContentOfContentTypeAsync(
                                   ListContentOfContentTypesAsync, contentType, pageTypeIds, languageBranchId, cancellationToken))
                {
                    // An entry is created the first time a type id appears in the rows; TryAdd
                    // cannot collide here because the lookup just missed.
                    if (!contentUsageOfContentTypes.TryGetValue(typeId, out var entry))
                    {
                        entry = (new HashSet<ContentReference>(), new List<ContentUsage>());
                        contentUsageOfContentTypes.TryAdd(typeId, entry);
                    }

                    // The tuple is a copy, but its HashSet and List are the same objects as in the
                    // stored entry, so adding through it updates the cache. A content link already
                    // seen for the same type id is skipped, so each content appears once per type.
                    if (!entry.ContentLinks.Add(usage.ContentLink))
                        continue;

                    entry.ContentUsages.Add(usage);
                    if (typeId == contentType.ID)
                        yield return usage;
                }

                if (_queryFailures == queryFailuresBefore)
                    _languagePageContentUsages[languageBranchId] = contentUsageOfContentTypes;
            }
            else if (type == BaseContentType.Media && mediaTypeIds.Count > 0)
            {
                // Media is queried and cached under the invariant branch whatever languageBranchId
                // was passed; with no invariant branch, media gives nothing.
                var invariantLanguageBranchId = GetInvariantLanguageBranchId();
                if (invariantLanguageBranchId is null)
                    yield break;

                if (_languageMediaContentUsages.TryGetValue(invariantLanguageBranchId.Value, out var contentUsageOfContentTypes))
                {
                    if (!contentUsageOfContentTypes.TryGetValue(contentType.ID, out var cached))
                        yield break;

                    foreach (var contentUsage in cached.ContentUsages)
                        yield return contentUsage;

                    yield break;
                }

                contentUsageOfContentTypes = new Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>();
                var queryFailuresBefore = _queryFailures;

                await foreach (var (typeId, usage) in GetListContentOfContentTypeAsync(
                                   ListContentOfContentTypesAsync, contentType, mediaTypeIds, invariantLanguageBranchId.Value, cancellationToken))
                {
                    if (!contentUsageOfContentTypes.TryGetValue(typeId, out var entry))
                    {
                        entry = (new HashSet<ContentReference>(), new List<ContentUsage>());
                        contentUsageOfContentTypes.TryAdd(typeId, entry);
                    }

                    if (!entry.ContentLinks.Add(usage.ContentLink))
                        continue;

                    entry.ContentUsages.Add(usage);
                    if (typeId == contentType.ID)
                        yield return usage;
                }

                if (_queryFailures == queryFailuresBefore)
                    _languageMediaContentUsages[invariantLanguageBranchId.Value] = contentUsageOfContentTypes;
            }
            else if (type == BaseContentType.Block && blockTypeIds.Count > 0)
            {
                // All four block queries below write into this one dictionary and share its
                // per-type duplicate check.
                if (_languageBlockContentUsages.TryGetValue(languageBranchId, out var contentUsageOfContentTypes))
                {
                    if (!contentUsageOfContentTypes.TryGetValue(contentType.ID, out var cached))
                        yield break;

                    foreach (var contentUsage in cached.ContentUsages)
                        yield return contentUsage;

                    yield break;
                }

                contentUsageOfContentTypes = new Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>();
                var queryFailuresBefore = _queryFailures;

                if (blockTypeIds.Count > 0)
                {
                    // First, block items stored as content of the block types, found through the
                    // plain content query.
                    await foreach (var (typeId, usage) in GetListContentOfContentTypeAsync(
                                       ListContentOfContentTypesAsync, contentType, blockTypeIds, languageBranchId, cancellationToken))
                    {
                        if (!contentUsageOfContentTypes.TryGetValue(typeId, out var entry))
                        {
                            entry = (new HashSet<ContentReference>(), new List<ContentUsage>());
                            contentUsageOfContentTypes.TryAdd(typeId, entry);
                        }

                        if (!entry.ContentLinks.Add(usage.ContentLink))
                            continue;

                        entry.ContentUsages.Add(usage);
                        if (typeId == contentType.ID)
                            yield return usage;
                    }

                    // Then content found through property definitions of the block types. Example:
                    // if content 42 was already returned under type 5 by the previous query and
                    // appears again under type 5 here, the HashSet rejects it and it is not
                    // yielded twice.
                    await foreach (var (typeId, usage) in GetListContentOfContentTypeAsync(
                                       ListContentOfBlockTypesAsync, contentType, blockTypeIds, languageBranchId, cancellationToken))
                    {
                        if (!contentUsageOfContentTypes.TryGetValue(typeId, out var entry))
                        {
                            entry = (new HashSet<ContentReference>(), new List<ContentUsage>());
                            contentUsageOfContentTypes.TryAdd(typeId, entry);
                        }

                        if (!entry.ContentLinks.Add(usage.ContentLink))
                            continue;

                        entry.ContentUsages.Add(usage);
                        if (typeId == contentType.ID)
                            yield return usage;
                    }
                }

                // The nested-block query runs only when some block type is used as a local block,
                // which also keeps its VALUES list non-empty.
                if (localBlockTypeIds.Count > 0)
                {
                    await foreach (var (typeId, usage) in GetListContentOfContentTypeAsync(
                                       ListContentOfBlockTypeWithNestedBlockAsync, contentType, localBlockTypeIds, languageBranchId, cancellationToken))
                    {
                        if (!contentUsageOfContentTypes.TryGetValue(typeId, out var entry))
                        {
                            entry = (new HashSet<ContentReference>(), new List<ContentUsage>());
                            contentUsageOfContentTypes.TryAdd(typeId, entry);
                        }

                        if (!entry.ContentLinks.Add(usage.ContentLink))
                            continue;

                        entry.ContentUsages.Add(usage);
                        if (typeId == contentType.ID)
                            yield return usage;
                    }
                }

                // Inline-block usages are read only when the UI option is on; the option is
                // checked again on every uncached block scan.
                if (IsInlineBlockEnabled(ServiceLocator.Current.GetRequiredService<UIOptions>())
                    && blockTypeIds.Count > 0)
                {
                    await foreach (var (typeId, usage) in GetListContentOfContentTypeAsync(
                                       ListContentOfBlockTypeInlineBlockAsync, contentType, blockTypeIds, languageBranchId,
                                       cancellationToken))
                    {
                        if (!contentUsageOfContentTypes.TryGetValue(typeId, out var entry))
                        {
                            entry = (new HashSet<ContentReference>(), new List<ContentUsage>());
                            contentUsageOfContentTypes.TryAdd(typeId, entry);
                        }

                        if (!entry.ContentLinks.Add(usage.ContentLink))
                            continue;

                        entry.ContentUsages.Add(usage);
                        if (typeId == contentType.ID)
                            yield return usage;
                    }
                }

                if (_queryFailures == queryFailuresBefore)
                    _languageBlockContentUsages[languageBranchId] = contentUsageOfContentTypes;
            }
            else if (otherContentTypeIds.Count > 0)
            {
                // Reached for every kind not handled above, including a page, media or block type
                // whose own id set is empty.
                if (_languageOtherContentUsages.TryGetValue(languageBranchId, out var contentUsageOfContentTypes))
                {
                    if (!contentUsageOfContentTypes.TryGetValue(contentType.ID, out var cached))
                        yield break;

                    foreach (var contentUsage in cached.ContentUsages)
                        yield return contentUsage;

                    yield break;
                }

                contentUsageOfContentTypes = new Dictionary<int, (HashSet<ContentReference> ContentLinks, List<ContentUsage> ContentUsages)>();
                var queryFailuresBefore = _queryFailures;

                await foreach (var (typeId, usage) in GetListContentOfContentTypeAsync(
                                   ListContentOfContentTypesAsync, contentType, otherContentTypeIds, languageBranchId, cancellationToken))
                {
                    if (!contentUsageOfContentTypes.TryGetValue(typeId, out var entry))
                    {
                        entry = (new HashSet<ContentReference>(), new List<ContentUsage>());
                        contentUsageOfContentTypes.TryAdd(typeId, entry);
                    }

                    if (!entry.ContentLinks.Add(usage.ContentLink))
                        continue;

                    entry.ContentUsages.Add(usage);
                    if (typeId == contentType.ID)
                        yield return usage;
                }

                if (_queryFailures == queryFailuresBefore)
                    _languageOtherContentUsages[languageBranchId] = contentUsageOfContentTypes;
            }
        }

        /// <summary>
        /// Runs one query through the passed delegate and turns its rows into (type id, usage)
        /// pairs. The query is awaited in its own try because C# does not allow yield return inside
        /// a try block that has a catch; on failure the error is logged and the sequence is empty.
        /// </summary>
        protected async IAsyncEnumerable<(int TypeId, ContentUsage Usage)> GetListContentOfContentTypeAsync(
            Func<HashSet<int>, int, CancellationToken, Task<DataTable>> listContentUsageOfContentTypeAsync,
            ContentType contentType,
            HashSet<int> contentTypeIds,
            int languageBranchId,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            DataTable dataTable = null;

            try
            {
                dataTable = await listContentUsageOfContentTypeAsync(contentTypeIds, languageBranchId, cancellationToken);
            }
            catch (Exception ex)
            {
                var message =
                    $"Cannot get of content usages of the content type {contentType.Name} ({contentType.ID}): {ex.Message}";

                ServiceLocator.Current.GetInstance<ILogCollector>()?.AppendLine(message);
                LogManager.GetLogger(typeof(ContentModelUsageRepositorySlim)).Error(message, ex);
                _queryFailures++;
            }

            if (dataTable == null || dataTable.Rows.Count == 0)
                yield break;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                // Cancellation is checked on each row, so a cancelled caller stops between rows
                // even though the table is already fully loaded.
                cancellationToken.ThrowIfCancellationRequested();

                // Rows without a content id are skipped.
                var usage = MapToContentUsage(dataRow);
                if (usage is null)
                    continue;

                // The type id column is parsed the same way, and a non-numeric value would throw.
                var typeId = int.Parse(dataRow[_contentTypeId].ToString() ?? string.Empty);
                yield return (typeId, usage);
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<ContentUsage> ListContentOfContentTypeAsync(
            ContentType contentType,
            IEnumerable<ContentType> contentTypes,
            int languageBranchId,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Database-backed streams and provider lists are collected first and read afterwards,
            // in that order.
            var asyncResults = new List<IAsyncEnumerable<ContentUsage>>();
            var syncResults = new List<IList<ContentUsage>>();

            // Iterate calls back once for each registered provider; a cancellation thrown inside
            // the callback ends the whole call before anything is yielded.
            _providerManager.ProviderMap.Iterate(contentProvider =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The default provider's content lives in the CMS tables, so it gets the
                // SQL-backed stream. That async iterator does nothing until it is enumerated
                // below, so the queries run only after all other providers have been asked.
                if (contentProvider.IsDefaultProvider)
                {
                    asyncResults.Add(
                        GetListContentOfContentTypeAsync(
                            contentType,
                            contentTypes,
                            languageBranchId,
                            cancellationToken));
                    return;
                }

                // Other providers answer synchronously during iteration and receive only the
                // content type; neither the language branch nor the content type list is passed to
                // them.
                syncResults.Add(contentProvider.ListContentOfContentType(contentType));
            });

            foreach (var asyncResult in asyncResults)
            {
                // WithCancellation hands the token to the enumerator, and the stream was also
                // built with the same token.
                await foreach (var contentUsage in asyncResult.WithCancellation(cancellationToken))
                    yield return contentUsage;
            }

            // Provider results follow all database results, with no deduplication between the two.
            foreach (var syncResult in syncResults)
            {
                foreach (var contentUsage in syncResult)
                    yield return contentUsage;
            }
        }
    }
}

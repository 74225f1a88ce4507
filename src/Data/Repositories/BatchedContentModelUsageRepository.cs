/*
 * Collects every saved version and language of content that uses a content type. Content in the
 * default store is read with SQL, and content in other providers comes from each provider's own
 * listing. On first use, GetListContentOfContentType loads usages for all page types, all block
 * types and, when enabled, inline blocks, querying the type IDs in batches. It groups the rows by
 * content type ID into _contentTypeContentUsages. Later calls read that map and copy the stored
 * list, and for block types they also run a per-type nested block query whose results are never
 * cached. External providers are listed separately, and each failure is logged without stopping
 * the rest.
 */
using System.Collections.Concurrent;
using System.Data;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.ContentProviders;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Web;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories
{
    internal class BatchedContentModelUsageRepository : RepositoryBase, IContentModelUsageRepository
    {
        private readonly IContentProviderManager _contentProviderManager;
        private readonly IContentTypeRepository _contentTypeRepository;

        /// <summary>
        /// Cache of usages keyed by content type ID, shared by all calls on this instance. It is
        /// filled in one pass when empty and never emptied afterwards, so later database changes
        /// are not seen while it holds entries.
        /// </summary>
        private ConcurrentDictionary<int, List<ContentUsage>> _contentTypeContentUsages;
        /// <summary>
        /// How many content type IDs go into one query. For example, 250 page types with a size of
        /// 100 give three page queries.
        /// </summary>
        private readonly int _batchSize;

        public BatchedContentModelUsageRepository(IDbExecutor dbExecutor,
            DorvatixOptions dorvatixOptions,
            IContentTypeRepository contentTypeRepository,
            IContentProviderManager providerManager) : base(dbExecutor)
        {
            _contentTypeRepository = contentTypeRepository;
            _contentProviderManager = providerManager;
            _contentTypeContentUsages = new ConcurrentDictionary<int, List<ContentUsage>>();
            _batchSize = dorvatixOptions.AiAssistantOptions.ContentTypeContentUsageQueryBatchSize;
        }

        public virtual List<ContentUsage> ListContentOfContentType(ContentType contentType)
        {
            var contentUsages = new List<ContentUsage>();

            // The default provider is answered from this repository's SQL-backed cache, and every
            // other provider answers from its own listing. The callback returns false after each
            // provider, and the results of all providers visited are merged into one list.
            _contentProviderManager.ProviderMap
                .Iterate(contentProvider =>
                {
                    contentUsages.AddRange(
                        !contentProvider.IsDefaultProvider
                            ? contentProvider
                                .ListContentOfContentType(contentType)
                            : GetListContentOfContentType(contentType)
                    );

                    return false;
                });

            return contentUsages;
        }

        public virtual List<ContentUsage> ListExternalContentOfContentType(IEnumerable<IExternalContentProvider> externalContentProviders)
        {
            List<ContentUsage> contentUsages = new List<ContentUsage>();

            // Each provider is tried on its own, so one that throws loses only its own results.
            foreach (IExternalContentProvider externalContentProvider in externalContentProviders)
            {
                try
                {
                    contentUsages.AddRange(externalContentProvider.ListContent());
                }
                catch(Exception exception)
                {
                    string line = $"Cannot scan content usage for the external provider {externalContentProvider.Name}: {exception.Message}";
                    // The message goes both to the collected log, when one can be resolved, and to
                    // the error log with the exception.
                    ServiceLocator.Current.GetInstance<ILogCollector>()?.AppendLine(line);
                    LogManager.GetLogger(typeof(BatchedContentModelUsageRepository)).Log(Level.Error, line, exception);
                }
            }

            return contentUsages;
        }

        protected List<ContentUsage> GetListContentOfContentType(ContentType contentType)
        {
            // The whole cache is built in one pass on the first call. If the database has no
            // matching rows, the map stays empty and this pass runs again on every call.
            if (_contentTypeContentUsages.Count == 0)
            {
                _contentTypeContentUsages = new ConcurrentDictionary<int, List<ContentUsage>>();
                // Read before the loads so the inline block pass below is only attempted when the
                // UI option is on.
                var inlineBlockEnabled = IsInlineBlockEnabled(ServiceLocator.Current.GetRequiredService<UIOptions>());

                AddContentTypeContentUsages(
                    ListContentOfContentTypeFromMultipleTables(ListContentOfPageTypeInBatches));

                AddContentTypeContentUsages(
                    ListContentOfContentTypeFromMultipleTables(ListContentOfBlockTypeInBatches));

                if (inlineBlockEnabled)
                {
                    //inline blocks might not exist all the time
                    try
                    {
                        // A failure here is logged and skipped, so page and block usages already
                        // loaded stay in the cache.
                        AddContentTypeContentUsages(
                            ListContentOfContentTypeFromMultipleTables(ListContentOfBlockTypeInlineBlockInBatches));
                    }
                    catch (Exception ex)
                    {
                        ServiceLocator.Current.GetInstance<ILogger>().Error(ex.Message, ex);
                    }
                }
            }

            _contentTypeContentUsages.TryGetValue(contentType.ID, out var contentUsages);

            // The cached list is copied so that the nested block rows added below, and any change
            // made by a caller, never alter the cache.
            contentUsages = contentUsages is null
                ? new List<ContentUsage>()
                : new List<ContentUsage>(contentUsages);

            // Blocks can also sit inside other blocks' properties. That query has no content type
            // column, so it runs per type on each call and is not cached.
            if (contentType is BlockType || contentType.Base == ContentTypeBase.Block)
            {
                contentUsages.AddRange(
                    ListContentOfContentType(contentType, ListContentOfBlockTypeWithNestedBlock));
            }

            return contentUsages;
        }

        protected void AddContentTypeContentUsages(
            List<(int ContentTypeId, ContentUsage ContentUsage)> contentTypeContentUsages)
        {
            foreach ((int contentTypeId, ContentUsage contentUsage) in contentTypeContentUsages)
            {
                // Creates the list for a type ID the first time that ID appears. Duplicate rows
                // for the same type are all appended.
                if (!_contentTypeContentUsages.TryGetValue(contentTypeId, out var contentUsages))
                {
                    contentUsages = new List<ContentUsage>();
                    _contentTypeContentUsages.TryAdd(contentTypeId, contentUsages);
                }

                contentUsages.Add(contentUsage);
            }
        }

        protected List<ContentUsage> ListContentOfContentType(ContentType contentType,
            Func<ContentType, DataTable> listContent)
        {
            var contentUsages = new List<ContentUsage>();

            // Rows lacking a content or work ID map to null and are dropped.
            foreach (DataRow dataRow in listContent(contentType).Rows)
            {
                var contentUsage = MapToContentUsage(dataRow);

                if (contentUsage is not null)
                {
                    contentUsages.Add(contentUsage);
                }
            }

            return contentUsages;
        }

        protected List<(int ContentTypeId, ContentUsage ContentUsage)> ListContentOfContentType(
            Func<DataTable> listContent)
        {
            var contentTypeContentUsages = new List<(int ContentTypeId, ContentUsage ContentUsage)>();

            foreach (DataRow dataRow in listContent().Rows)
            {
                var contentTypeContentUsage = MapToContentTypeContentUsage(dataRow);

                // Rows also need a content type ID to be grouped, so rows where that column is
                // missing or not an int are skipped.
                if (contentTypeContentUsage.ContentUsage is not null &&
                    contentTypeContentUsage.ContentTypeId.HasValue)
                {
                    contentTypeContentUsages.Add((contentTypeContentUsage.ContentTypeId.Value,
                        contentTypeContentUsage.ContentUsage));
                }
            }

            return contentTypeContentUsages;
        }

        protected List<(int ContentTypeId, ContentUsage ContentUsage)> ListContentOfContentTypeFromMultipleTables(
            Func<IEnumerable<DataTable>> listContent)
        {
            var contentTypeContentUsages = new List<(int ContentTypeId, ContentUsage ContentUsage)>();

            // Each table is one batch query, and all batches are flattened into a single list of
            // type ID and usage pairs.
            foreach (DataTable dataTable in listContent())
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    var contentTypeContentUsage = MapToContentTypeContentUsage(dataRow);

                    if (contentTypeContentUsage.ContentUsage is not null &&
                        contentTypeContentUsage.ContentTypeId.HasValue)
                    {
                        contentTypeContentUsages.Add((contentTypeContentUsage.ContentTypeId.Value,
                            contentTypeContentUsage.ContentUsage));
                    }
                }
            }

            return contentTypeContentUsages;
        }

        protected DataTable ListContentOfPageType(IEnumerable<ContentType> contentTypes)
        {
            // The type IDs are turned into a parameterised IN clause, and the produced values
            // become the query parameters.
            var where = $"Where {BuildSqlWhereIn("tblPage.fkPageTypeID", contentTypes.Select(x => x.ID).ToList(), out var parameterValues)}";
            IDbDataParameter[] parameters = BuildDbParameters(parameterValues);

            // Joining tblWorkPage returns one row per saved version, with its language from
            // tblLanguageBranch. DISTINCT removes the duplicates the tblPageLanguage join can
            // create.
            return DbExecutor.ExecuteQuery($@"
SELECT DISTINCT
	tblPage.pkID as ContentID, 
	tblWorkPage.pkID as WorkID,
	tblWorkPage.Name,
	tblLanguageBranch.LanguageID AS LanguageBranch,
    tblPage.fkPageTypeID AS ContentTypeID
FROM 
	tblWorkPage
INNER JOIN 
	tblPage ON tblWorkPage.fkPageID = tblPage.pkID
INNER JOIN 
	tblPageLanguage ON tblWorkPage.fkPageID=tblPageLanguage.fkPageID 
INNER JOIN
	tblLanguageBranch ON tblLanguageBranch.pkID=tblWorkPage.fkLanguageBranchID
{where}
", parameters: parameters);
        }
        
        protected DataTable ListContentOfBlockType(IEnumerable<ContentType> contentTypes)
        {
            // A block is matched through its property definitions, whose fkContentTypeID is the
            // block's type.
            var where = $"Where {BuildSqlWhereIn("tblPropertyDefinition.fkContentTypeID", contentTypes.Select(x => x.ID).ToList(), out var parameterValues)}";
            IDbDataParameter[] parameters = BuildDbParameters(parameterValues);

            // Every work content row with a property defined by one of the types yields a row.
            // DISTINCT collapses the many properties of one version into a single row.
            return DbExecutor.ExecuteQuery($@"
SELECT DISTINCT
	tblWorkContent.fkContentID AS ContentID, 
	tblWorkContent.pkID AS WorkID,
    tblWorkContent.Name,
	tblLanguageBranch.LanguageID AS LanguageBranch, 
	tblPropertyDefinition.fkContentTypeID AS ContentTypeID
FROM 
	tblWorkContentProperty 
INNER JOIN
    tblPropertyDefinition ON tblWorkContentProperty.fkPropertyDefinitionID = tblPropertyDefinition.pkID
INNER JOIN
    tblWorkContent ON tblWorkContentProperty.fkWorkContentID = tblWorkContent.pkID
INNER JOIN
    tblLanguageBranch ON tblLanguageBranch.pkID = tblWorkContent.fkLanguageBranchID
{where}
", parameters: parameters);
        }

        protected DataTable ListContentOfBlockTypeWithNestedBlock(ContentType contentType)
        {
            // The LIKE is a prefix match, so any property whose ScopeName begins with a scope
            // returned by dbo.GetScopedBlockProperties for this type counts. The hint forces the
            // ScopeName index for that match.
            return DbExecutor.ExecuteQuery($@"
SELECT DISTINCT
	WorkContent.fkContentID as ContentID, 
	WorkContent.pkID as WorkID,
	WorkContent.Name,
	LanguageBranch.LanguageID AS LanguageBranch
FROM tblWorkContentProperty as Property WITH(INDEX(IDX_tblWorkContentProperty_ScopeName))
INNER JOIN
    dbo.GetScopedBlockProperties(@ID) as ScopedProperties ON Property.ScopeName LIKE (ScopedProperties.ScopeName + '%')
INNER JOIN
    tblWorkContent as WorkContent ON WorkContent.pkID = Property.fkWorkContentID
INNER JOIN
    tblLanguageBranch as LanguageBranch ON LanguageBranch.pkID=WorkContent.fkLanguageBranchID
", parameters: BuildDbParameters(new Dictionary<string, object?> { { "ID", contentType.ID } }));
        }

        protected IEnumerable<DataTable> ListContentOfBlockTypeInlineBlockInBatches()
        {
            // Only types whose model type derives from BlockData are queried, split into groups of
            // _batchSize.
            var contentTypeBatches = _contentTypeRepository.List().Where(x => typeof(BlockData).IsAssignableFrom(x.ModelType)).Split(_batchSize);
            
            foreach (var contentTypes in contentTypeBatches)
            {
                // Each batch is queried only when the caller enumerates it, one database round
                // trip per batch.
                yield return ListContentOfBlockTypeInlineBlock(contentTypes);
            }
        }

        protected DataTable ListContentOfBlockTypeInlineBlock(IEnumerable<ContentType> contentTypes)
        {
            var where = $"Where {BuildSqlWhereIn("tblInlineBlockUsage.fkContentTypeID", contentTypes.Select(x => x.ID).ToList(), out var parameterValues)}";
            IDbDataParameter[] parameters = BuildDbParameters(parameterValues);

            // Inline block usages come from tblInlineBlockUsage, which already records the
            // content, version and type of each use.
            return DbExecutor.ExecuteQuery($@"
SELECT DISTINCT
    tblInlineBlockUsage.fkContentID as ContentID, 
    tblInlineBlockUsage.fkWorkContentID as WorkID,
    tblWorkContent.Name,
    tblLanguageBranch.LanguageID AS LanguageBranch,
	tblInlineBlockUsage.fkContentTypeID AS ContentTypeID
FROM tblInlineBlockUsage
INNER JOIN
    tblWorkContent ON tblInlineBlockUsage.fkWorkContentID = tblWorkContent.pkID
INNER JOIN
    tblLanguageBranch ON tblLanguageBranch.pkID = tblWorkContent.fkLanguageBranchID
{where}
", parameters: parameters);
        }

        protected bool IsInlineBlockEnabled(UIOptions uiOptions)
        {
            // Reflection lets this work whether or not UIOptions has the property. When the
            // property is missing, inline blocks are treated as off.
            var inlineBlocksProperty = uiOptions.GetType().GetProperty("InlineBlocksInContentAreaEnabled");
            if (inlineBlocksProperty == null)
            {
                return false;
            }

            var value = inlineBlocksProperty.GetValue(uiOptions);
            // Any value that is not a boxed bool, including null, counts as false.
            return value is bool && (bool)value;
        }

        protected static (int? ContentTypeId, ContentUsage? ContentUsage) MapToContentTypeContentUsage(DataRow dataRow)
        {
            var id = dataRow["ContentID"].ToString();
            var workId = dataRow["WorkID"].ToString();
            // The as cast yields null for DBNull or any non-int column value, and such rows are
            // later skipped.
            var contentTypeId = dataRow["ContentTypeID"] as int?;

            // Both IDs must be present to build a ContentReference. An empty or null result marks
            // the row as unusable rather than throwing.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(workId))
            {
                return new ValueTuple<int?, ContentUsage?>(null, null);
            }

            return new ValueTuple<int?, ContentUsage?>(contentTypeId, new ContentUsage
            {
                ContentLink = new ContentReference(int.Parse(id), int.Parse(workId)),
                LanguageBranch = dataRow["LanguageBranch"].ToString()?.TrimEnd(),
                Name = dataRow["Name"].ToString()
            });
        }

        /// <summary>
        /// Used for the nested block query, whose rows carry no ContentTypeID column, so only the
        /// usage itself is mapped.
        /// </summary>
        protected static ContentUsage? MapToContentUsage(DataRow dataRow)
        {
            var id = dataRow["ContentID"].ToString();
            var workId = dataRow["WorkID"].ToString();

            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(workId))
            {
                return null;
            }

            return new ContentUsage
            {
                ContentLink = new ContentReference(int.Parse(id), int.Parse(workId)),
                LanguageBranch = dataRow["LanguageBranch"].ToString()?.TrimEnd(),
                Name = dataRow["Name"].ToString()
            };
        }
        
         protected IEnumerable<DataTable> ListContentOfPageTypeInBatches()
        {
            // Same batching as the block listing, but for types whose model derives from PageData,
            // queried against the page tables.
            var contentTypeBatches = _contentTypeRepository.List().Where(x => typeof(PageData).IsAssignableFrom(x.ModelType)).Split(_batchSize);
            
            foreach (var contentTypes in contentTypeBatches)
            {
                yield return ListContentOfPageType(contentTypes);
            }
        }

        protected IEnumerable<DataTable> ListContentOfBlockTypeInBatches()
        {
            // Block types from the repository, grouped by _batchSize and queried lazily as the
            // caller enumerates.
            var contentTypeBatches = _contentTypeRepository.List().Where(x => typeof(BlockData).IsAssignableFrom(x.ModelType)).Split(_batchSize);

            foreach (var contentTypes in contentTypeBatches)
            {
                yield return ListContentOfBlockType(contentTypes);
            }
        }
    }
}

/*
 * Finds content-quality issues in one site language and records them in the shared scan context.
 * AnalyzeAsync first caches the content types named by the context's issue properties, then
 * resolves the site language and runs AnalyzeContentUsagesAsync. That method gathers matching
 * content for each issue property and fetches references for all blocks and media in one batch. It
 * then walks each block or media item up to the normal pages that use it, through
 * SearchContainers. The property-level AddIssue sends property pairs to the alt-text analyzer or
 * to a resolved analyzer, and the final AddIssue stores keyed entities with TryAdd, so the first
 * entry for a key wins. AnalyzeExternalAsync handles the context's external usages separately,
 * through the delegating analyzer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using AltTextIssue = Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers.AltTextIssue;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners
{
    /// <summary>
    /// Keeps a content-type cache that lives as long as the instance and that AnalyzeAsync fills.
    /// All issues, pages and counts are written into the IssueScannerContext passed to each call,
    /// not kept here.
    /// </summary>
    internal class IssueAnalyzerSlim : IIssueAnalyzer
    {
        private readonly IContentRepository _contentRepository;
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly IPropertyLoader _propertyLoader;
        private readonly IAltTextPropertyIssueAnalyzer _altTextPropertyIssueAnalyzer;
        private readonly IPropertyIssueAnalyzerResolver _propertyIssueAnalyzerResolver;
        private readonly ILanguageBranchRepository _languageBranchRepository;
        private readonly DelegatingExternalPropertyIssueAnalyzer _delegatingExternalPropertyIssueAnalyzer;
        private readonly IContentModelUsageRepository _contentModelUsage;
        /// <summary>
        /// Keyed by content type ID; LoadContentTypesToAnalyze fills it and no code here clears it,
        /// so an instance reused across scans keeps earlier types; its values are also handed to
        /// the usage listing in GetUsageContentReferencesAsync.
        /// </summary>
        private readonly Dictionary<int, ContentType> _contentTypesToAnalyze;
        private readonly IContentUsageRepositorySlim _contentUsageRepository;

        public IssueAnalyzerSlim(IContentRepository contentRepository, IContentTypeRepository contentTypeRepository, IPropertyLoader propertyLoader, IAltTextPropertyIssueAnalyzer altTextPropertyIssueAnalyzer, IPropertyIssueAnalyzerResolver propertyIssueAnalyzerResolver, ILanguageBranchRepository languageBranchRepository, DelegatingExternalPropertyIssueAnalyzer delegatingExternalPropertyIssueAnalyzer, IContentModelUsageRepository contentModelUsage, IContentUsageRepositorySlim contentUsageRepository)
        {
            _contentRepository = contentRepository;
            _contentTypeRepository = contentTypeRepository;
            _propertyLoader = propertyLoader;
            _altTextPropertyIssueAnalyzer = altTextPropertyIssueAnalyzer;
            _propertyIssueAnalyzerResolver = propertyIssueAnalyzerResolver;
            _languageBranchRepository = languageBranchRepository;
            _delegatingExternalPropertyIssueAnalyzer = delegatingExternalPropertyIssueAnalyzer;
            _contentModelUsage = contentModelUsage;
            _contentUsageRepository = contentUsageRepository;
            _contentTypesToAnalyze = new Dictionary<int, ContentType>();
        }

        /// <summary>
        /// Lists all content types once, then matches each issue property by ContentTypeId; IDs
        /// with no matching type are skipped without a log, and TryAdd keeps one entry per type,
        /// e.g. two properties on type 12 give a single cache entry.
        /// </summary>
        private void LoadContentTypesToAnalyze(IssueScannerContext context)
        {
            IEnumerable<ContentType> contentTypes = _contentTypeRepository
                .List();

            foreach (ContentIssueProperty contentIssueProperty in context.ContentIssueProperties)
            {
                ContentType? contentType = contentTypes
                    .FirstOrDefault(x => x.ID == contentIssueProperty.ContentTypeId);
                
                if (contentType is not null)
                {
                    bool _ = _contentTypesToAnalyze.TryAdd(contentType.ID, contentType);
                }
            }
        }

        /// <summary>
        /// The type cache must be filled before AnalyzeContentUsagesAsync, which skips every issue
        /// property whose type is not cached; any exception escaping the scan is marked on the
        /// context and logged but not rethrown, so callers learn of failure only through the
        /// context.
        /// </summary>
        public async Task AnalyzeAsync(IssueScannerContext context, CancellationToken cancellationToken = default)
        {
            try
            {
                LoadContentTypesToAnalyze(context);

                LanguageBranch? languageBranch = _languageBranchRepository
                    .Load(context.SiteProfile.Language);

                // An unknown site language ends the scan with only a log line: no error is marked
                // on the context and nothing is recorded.
                if (languageBranch is null)
                {
                    ILogCollector? logger = ServiceLocator.Current
                        .GetInstance<ILogCollector>();
                    
                    // The null-conditional call means no collector line is written when no
                    // collector instance is returned.
                    logger?.AppendLine("No language found: " + context.SiteProfile.Language + ".");
                    
                    return;
                }

                await AnalyzeContentUsagesAsync(
                    context,
                    context.SiteProfile.Language,
                    languageBranch.ID,
                    cancellationToken);
            }
            catch (Exception e)
            {
                context.MarkAnalysisError(e);
                
                string message = "Failed to analyze usage: " + e.Message + ".<br>";
                ILogCollector? logger = ServiceLocator.Current.GetInstance<ILogCollector>();
                logger?.AppendLine(message);
                
                LogManager.GetLogger(typeof(IssueAnalyzerSlim))
                    .Error(message, e);
            }
        }
        
        /// <summary>
        /// Runs the synchronous external scan on the thread pool; the token only stops the work
        /// from starting, since it is not passed into the loop.
        /// </summary>
        public async Task AnalyzeExternalAsync(IssueScannerContext context, CancellationToken cancellationToken = default)
        {
            await Task.Run(() => AnalyzeExternalContentUsages(context), cancellationToken);
        }

        /// <summary>
        /// Works in three phases: collect content per issue property, batch-load references for
        /// blocks and media, then analyze each item, with shared caches cleared at the end.
        /// </summary>
        private async Task AnalyzeContentUsagesAsync(IssueScannerContext context, string languageId, int languageBranchId, CancellationToken cancellationToken = default)
        {
            LanguageSelector languageSelector = new LanguageSelector(languageId);
            Dictionary<ContentIssueProperty, List<IContent>> contentIssuePropertyContents = new Dictionary<ContentIssueProperty, List<IContent>>();
            List<IContent> blockOrMediaContent = new List<IContent>();
            foreach (ContentIssueProperty contentIssueProperty in context.ContentIssueProperties)
            {
                // A property with no language applies to every language; one bound to another
                // language is skipped.
                if (contentIssueProperty.Language is not null && contentIssueProperty.Language != languageId)
                {
                    continue;
                }

                // Skips properties whose type was not found while loading the cache.
                if (!_contentTypesToAnalyze.TryGetValue(contentIssueProperty.ContentTypeId, out ContentType? contentType))
                {
                    continue;
                }
                
                List<IContent> contentList = [];
                // The list is registered before loading, so a property with no matching content
                // still gets an empty entry and simply yields no issues.
                contentIssuePropertyContents.TryAdd(contentIssueProperty, contentList);

                // References arrive without version, so TryGet loads the content in the scan
                // language; items that are missing or not available in that language are skipped.
                await foreach (ContentReference contentReference in GetUsageContentReferencesAsync(contentType, languageBranchId, cancellationToken))
                {
                    if (!_contentRepository.TryGet(contentReference, languageSelector, out IContent? content) || content is null)
                    {
                        continue;
                    }
                    
                    // Drops content of other types, which matters because the usage listing is
                    // given every cached type, not only this property's type.
                    if (!IsContentCompatibleWithIssueProperty(content, contentIssueProperty))
                    {
                        continue;
                    }
                    
                    contentList.Add(content);

                    // Blocks and media are collected for one batched reference query instead of
                    // one repository lookup per item.
                    if (content is BlockData
                        || content is MediaData)
                    {
                        blockOrMediaContent.Add(content);
                    }
                }
            }

            // Maps each referenced item to the set of rows that reference it; SearchContainers
            // reads this map for the first level and falls back to the repository for owners not
            // in it.
            var allReferences = new Dictionary<ContentReference, HashSet<ReferenceInformation>>();
            foreach (ReferenceInformation reference in await _contentUsageRepository.GetReferencesAsync(blockOrMediaContent.Select(x => x.ContentLink.ID), languageBranchId, cancellationToken))
            {
                if (!allReferences.TryGetValue(reference.ReferencedID, out var referenceSet))
                {
                    referenceSet = new HashSet<ReferenceInformation>();
                    allReferences.Add(reference.ReferencedID, referenceSet);
                }

                referenceSet.Add(reference);
            }
            foreach (KeyValuePair<ContentIssueProperty, List<IContent>> allContents in contentIssuePropertyContents)
            {
                ContentIssueProperty contentIssueProperty = allContents.Key;

                foreach (IContent content in allContents.Value)
                {
                    // Without external content providers, content is filtered by status and link
                    // type, and blocks or media are traced to pages. Otherwise each item is
                    // analyzed as its own container below.
                    if (context.ExternalContentProviders is null)
                    {
                        try
                        {
                            // For blocks, we want to process the block itself to detect issues specific to the block.
                            // Checking whether the block is in a published status is also necessary during content processing,
                            // as that process will find usage on published pages across all local block content languages.
                            // However, FAQ issues are specifically included because we want to identify usage in dependent assets as well.
                            // For pages, only content in a published status should be processed.
                            if (!context.ContentIssueTypes.Contains(ContentIssueType.Faq)
                                && content is IVersionable versionable
                                && versionable.Status != VersionStatus.Published)
                            {
                                continue;
                            }

                            if (content is BlockData or MediaData)
                            {
                                // Blocks may appear on various pages, so it’s necessary to find the exact usage container for a block.
                                // If the block is found in any publishable container, an issue will be created.
                                var searchedReferences = new HashSet<ContentReference>();
                                // Find the source content and all its usages
                                List<ContentOccurrence> contentOccurrences = [];
                                // Fills contentOccurrences with one entry per normal page reached,
                                // each holding that page and the path from it down to this
                                // content.
                                SearchContainers(content, searchedReferences, contentOccurrences, languageSelector, allReferences);

                                // Blocks or media not used on any normal page record nothing and
                                // add nothing to the counts.
                                if (contentOccurrences.Count == 0)
                                {
                                    continue;
                                }

                                // Counts items only from the first occurrence with a non-zero
                                // count, while issues are still recorded for every page; e.g. a
                                // block with 2 images on three pages adds 2 to the totals, not 6.
                                bool numberOfItemsIncreased = false;
                                foreach (ContentOccurrence contentOccurrence in contentOccurrences)
                                {
                                    AddIssue(context, contentIssueProperty, contentOccurrence.Container, content, contentOccurrence.SourceSearchContents, out int itemCount);

                                    if (!numberOfItemsIncreased && itemCount != 0)
                                    {
                                        context.CountItem(itemCount);
                                        numberOfItemsIncreased = true;
                                        context.ScanSiteStatus.TotalScannedItems += itemCount;
                                    }
                                }

                                continue;
                            }

                            // Shortcut, external and other non-normal page link types are skipped;
                            // only normal pages are analyzed as their own containers.
                            if (content is PageData { LinkType: not PageShortcutType.Normal })
                            {
                                continue;
                            }

                            // A page is its own container and target, and its search path holds
                            // only itself.
                            AddIssue(context, contentIssueProperty, content, content, [content], out int items);
                            context.CountItem(items);
                            context.ScanSiteStatus.TotalScannedItems += items;
                        }
                        catch (Exception e)
                        {
                            // Errors are handled per item: the context is marked, the error is
                            // logged and the loop moves to the next content.
                            context.MarkAnalysisError(e);
                            
                            string message = $"Failed to analyze usage for the content {content.ContentLink}: {e.Message}.<br>";
                            ILogCollector? logger = ServiceLocator.Current.GetInstance<ILogCollector>();
                            logger?.AppendLine(message);
                            LogManager.GetLogger(typeof(IssueSynchronizer))
                                .Error(message, e);
                        }

                        // Skips the branch below, which handles content only when external content
                        // providers are set.
                        continue;
                    }

                    // Here no status filter, container search or link type check applies; each
                    // content is analyzed as its own container and target.
                    try
                    {
                        AddIssue(context, contentIssueProperty, content, content, [content], out int items);
                        context.CountItem(items);
                        context.ScanSiteStatus.TotalScannedItems += items;
                    }
                    catch (Exception e)
                    {
                        context.MarkAnalysisError(e);
                        
                        string message = $"Failed to analyze usage for the content {content.ContentLink}: {e.Message}.<br>";
                        ILogCollector? logger = ServiceLocator.Current.GetInstance<ILogCollector>();
                        logger?.AppendLine(message);
                        LogManager.GetLogger(typeof(IssueAnalyzerSlim))
                            .Error(message, e);
                    }
                }
            }

            // Clears the usage cache for this language branch after the pass; per-item failures
            // are caught above, but an exception from the collection or reference phases reaches
            // AnalyzeAsync before this line runs.
            _contentModelUsage.RemoveContentUsageCache(languageBranchId);
        }

        /// <summary>
        /// Compares type IDs only, so content of a derived or related type does not match.
        /// </summary>
        private static bool IsContentCompatibleWithIssueProperty(IContent content, ContentIssueProperty contentIssueProperty)
        {
            return content.ContentTypeID == contentIssueProperty.ContentTypeId;
        }

        /// <summary>
        /// Loads each external usage by its versionless reference through TryGet with no language
        /// selector. Each item has its own try, so one failure does not stop the rest.
        /// </summary>
        private void AnalyzeExternalContentUsages(IssueScannerContext context)
        {
            if (context.ExternalContentUsages is null)
            {
                return;
            }
            
            foreach (ContentReference contentReference in context.ExternalContentUsages.Select(x => x.ContentLink.ToReferenceWithoutVersion()))
            {
                if (!_contentRepository.TryGet(contentReference, out IContent? content) || content is null)
                {
                    continue;
                }
                
                try
                {
                    // The content is passed as both container and target, and the provider name
                    // comes from its reference.
                    AddExternalIssue(context, content, content, contentReference.ProviderName, out int itemCount);
                    context.CountItem(itemCount);
                    context.ScanSiteStatus.TotalScannedItems += itemCount;
                }
                catch (Exception e)
                {
                    context.MarkAnalysisError(e);
                    
                    string message = $"Cannot analyze the external content {contentReference}: {e.Message}.<br>";
                    ILogCollector? logger = ServiceLocator.Current.GetInstance<ILogCollector>();
                    logger?.AppendLine(message);
                    LogManager.GetLogger(typeof(IssueScanner))
                        .Error(message, e);
                }
            }
        }

        /// <summary>
        /// Depth-first walk from a block or media item up through whatever references it, until
        /// pages are reached. For example, for an image in block B on page P, the walk starts with
        /// path [image], recurses into B with [B, image], and records P with SourceSearchContents
        /// [P, B, image], outermost first.
        /// </summary>
        private void SearchContainers(IContent? content, HashSet<ContentReference> searchedContentReferences, List<ContentOccurrence> contentOccurrences, LanguageSelector languageSelector, Dictionary<ContentReference, HashSet<ReferenceInformation>> allReferences, List<IContent>? pathToTarget = null)
        {
            // HashSet.Add returns false for an item already visited, which ends cycles and also
            // stops a second path to the same owner from producing occurrences again.
            if (content is null || !searchedContentReferences.Add(content.ContentLink))
            {
                return;
            }
            
            // The first call starts the path with the item itself; recursive calls pass a path
            // that already begins with the new owner.
            List<IContent> reversedPathToTarget = pathToTarget ?? [content]; // init with started content

            // Uses the batched map when it has an entry for this link; otherwise it asks the
            // repository for references to the content.
            foreach (ReferenceInformation referenceInformation in allReferences.TryGetValue(content.ContentLink, out var references) ? references : _contentRepository.GetReferencesToContent(content.ContentLink, false))
            {
                // Each owner is loaded in the scan language; a failure here reaches the per-item
                // catch in AnalyzeContentUsagesAsync.
                IContent owner = _contentRepository.Get<IContent>(referenceInformation.OwnerID, languageSelector);
                
                if (owner is PageData pageOwner)
                {
                    // A page ends its branch whatever its link type, but only a normal page is
                    // recorded as a container.
                    if (pageOwner.LinkType == PageShortcutType.Normal)
                    {
                        contentOccurrences.Add(new ContentOccurrence
                        {
                            Container = pageOwner,
                            SourceSearchContents = [pageOwner, ..reversedPathToTarget]
                        });
                    }

                    continue;
                }
                
                // Non-page owners, such as other blocks, are searched recursively with themselves
                // added to the front of the path.
                SearchContainers(owner, searchedContentReferences, contentOccurrences, languageSelector, allReferences, [owner, ..reversedPathToTarget]);
            }
        }

        /// <summary>
        /// Analyzes one target within one container and returns in itemCount the sum of counts
        /// reported by the analyzers. Containers outside the site's container references produce
        /// nothing, and any exception sets itemCount to 0 while issues already added stay in the
        /// context.
        /// </summary>
        private void AddIssue(IssueScannerContext context, ContentIssueProperty contentIssueProperty, IContent containerContent, IContent targetContent, IEnumerable<IContent> sourceSearchContents, out int itemCount)
        {
            try
            {
                itemCount = 0;
                if (!context.SiteContainerReferences.Contains(containerContent.ContentLink))
                {
                    return;
                }

                // Media already handled through an alt-text issue in this scan is skipped, so each
                // media item is analyzed once even when it is reached from several pages.
                if (contentIssueProperty.IsMediaData && targetContent is MediaData mediaData)
                {
                    if (context.AnalyzedContentReferences.Contains(mediaData.ContentLink))
                    {
                        return;
                    }
                }

                // Image URLs are routed once per container analysis.
                RoutedImageUrlCache routedImageUrls = new();

                // Each pair links the source properties for one owner to an optional target
                // property, resolved through the search path.
                IEnumerable<PropertyDataPair> propertyDataPairs = _propertyLoader.GetSourceTargetPropertyDataPairs(targetContent, containerContent, contentIssueProperty, sourceSearchContents);

                foreach (PropertyDataPair propertyDataPair in propertyDataPairs)
                { 
                    // Keep reporting issues if source properties are not specified, but page content type should be considered as a source (i.e. for address list)
                    if (propertyDataPair.SourceProperties.Count is 0 && !contentIssueProperty.ContentIssueType.SupportPageContentAsSource())
                    {
                        continue;
                    }
                    
                    bool isAltTextIssue = contentIssueProperty.ContentIssueType == ContentIssueType.AltText;
                    PropertyData? targetPropertyData = propertyDataPair.TargetPropertyData;
                    
                    // The target property may not be presented for some content, but still an issue should be reported
                    if (targetPropertyData == null && !isAltTextIssue)
                    {
                        // This is a return, not a continue, so a missing target on a non-alt-text
                        // pair also ends processing of all remaining pairs in this call.
                        return;
                    }

                    // A target that is not a string or long string also ends the whole call,
                    // except for FAQ issues, which accept any property type.
                    if (targetPropertyData is not null && targetPropertyData.Type is not PropertyDataType.String
                        and not PropertyDataType.LongString
                        && contentIssueProperty.ContentIssueType != ContentIssueType.Faq)
                    {
                        return;
                    }

                    // Alt-text pairs use only their first source property and never reach the
                    // resolver-based analyzers below.
                    if (isAltTextIssue)
                    {
                        PropertyDataPair.SourceProperty sourceProperty = propertyDataPair.SourceProperties
                            .First();

                        // Alt text should target the whole property
                        if (contentIssueProperty.TargetPropertyName is null && sourceProperty.SourceValue is not XhtmlString)
                        {
                            return;
                        }
                        
                        // The analyzer's count is added whether or not any of the returned issues
                        // is recorded.
                        IEnumerable<AltTextIssue> altTextIssues = _altTextPropertyIssueAnalyzer.ReportIssues(sourceProperty, targetPropertyData, routedImageUrls, out int issuesCount);
                        itemCount += issuesCount;
                        foreach (AltTextIssue altTextIssue in altTextIssues)
                        {
                            // If there is no reference for content issue, such as in content area, then there is nothing to add
                            if (altTextIssue.ContentReference is null && string.IsNullOrEmpty(altTextIssue.SourceContentLink))
                            {
                                continue;
                            }
                            
                            if (altTextIssue.ContentReference is not null)
                            {
                                // Registering the reference makes later calls skip this media item
                                // in the check at the top of this method.
                                context.AnalyzedContentReferences.Add(altTextIssue.ContentReference);
                            }
                            
                            // Issues that are already resolved are tagged as Existing; open issues
                            // get no generation type.
                            GenerationType? generationType = altTextIssue.IsResolved ? GenerationType.Existing : null;
                            // The source content is the alt-text issue's own link, while owner and
                            // target come from the pair and the target content.
                            AddIssue(context, propertyDataPair.OwnerContent, targetContent, contentIssueProperty.ContentTypeGuid, sourceProperty.SourcePropertyName, propertyDataPair.TargetPropertyName, context.SiteProfile, generationType, contentIssueProperty.ContentIssueType, contentIssueProperty.SourcePropertyCombinationType, altTextIssue.SourceContentLink, containerContent, altTextIssue.IsResolved);
                        }

                        continue;
                    }
                    
                    // When no analyzer is registered for the issue type, the null-conditional call
                    // leaves count at 0 and records no issue.
                    IPropertyIssueAnalyzer? issueAnalyzer = _propertyIssueAnalyzerResolver.GetByContentIssueType(contentIssueProperty.ContentIssueType);

                    int count = 0;
                    Issue? issue = issueAnalyzer?.ReportIssue(propertyDataPair.SourceProperties, targetPropertyData, out count);
                    itemCount += count;
                    if (issue is not null)
                    {
                        GenerationType? generationType = issue.IsResolved ? GenerationType.Existing : null;
                        // For resolver-based issues the source content is the pair owner's content
                        // ID as a string.
                        AddIssue(context, propertyDataPair.OwnerContent, targetContent, contentIssueProperty.ContentTypeGuid, issue.SourcePropertiesName, propertyDataPair.TargetPropertyName, context.SiteProfile, generationType, contentIssueProperty.ContentIssueType, contentIssueProperty.SourcePropertyCombinationType, propertyDataPair.OwnerContent.ContentLink.ID.ToString(), containerContent, issue.IsResolved);
                    }
                }
            }
            catch (Exception e)
            {
                context.MarkAnalysisError(e);
                
                LogManager.GetLogger(typeof(IssueAnalyzerSlim))
                    .Error(e.Message, e);
                itemCount = 0;
            }
        }

        /// <summary>
        /// Runs every issue type in the context against one external content item and sums the
        /// counts in itemCount. Recorded issues carry an empty content type GUID, empty property
        /// names, an And combination and the content GUID as their source.
        /// </summary>
        private void AddExternalIssue(IssueScannerContext context, IContent containerContent, IContent targetContent, string providerName, out int itemCount)
        {
            itemCount = 0;
            foreach (ContentIssueType contentIssueType in context.ContentIssueTypes)
            {
                Issue? issue = _delegatingExternalPropertyIssueAnalyzer.ReportIssue(targetContent.ContentGuid, contentIssueType, context.SiteProfile.Language, providerName, out int count);
                itemCount += count;
                if (issue is not null)
                {
                    GenerationType? generationType = issue.IsResolved ? GenerationType.Existing : null;
                    AddIssue(context, targetContent, targetContent, Guid.Empty, string.Empty, string.Empty, context.SiteProfile, generationType, contentIssueType, PropertyCombinationType.And, targetContent.ContentGuid.ToString(), containerContent, issue.IsResolved);
                }
            }
        }
        
        /// <summary>
        /// Builds the issue, page and link entities and stores them through TryAdd, so the first
        /// entry per key wins. For example, one issue found on two pages is stored once and raises
        /// TotalMissing once, but gets two page links because the page keys differ.
        /// </summary>
        private void AddIssue(IssueScannerContext context, IContent ownerContent, IContent targetContent, Guid contentTypeGuid, string sourcePropertyNames, string targetPropertyName, SiteProfile siteProfile, GenerationType? generationType, ContentIssueType contentIssueType, PropertyCombinationType sourcePropertyCombinationType, string sourceContent, IContent containerContent, bool isResolved)
        {
            // The owner language is always the scan's site language, not the content's own
            // language.
            ContentIssue contentIssue = CreateContentIssueEntity(ownerContent, targetContent, contentTypeGuid, sourcePropertyNames, targetPropertyName, siteProfile, context.SiteProfile.Language, context.MainLanguage, generationType, contentIssueType, sourcePropertyCombinationType, sourceContent);

            // Keys must be set on both entities before the link is created, because
            // CreateIssuePageContentIssue copies ContentKey and PageKey at creation.
            string contentKey = KeyBuilder.ContentKey(siteProfile.SiteDefinitionId, contentIssue);
            contentIssue.ContentKey = contentKey;

            IssuePage issuePage = CreateIssuePage(containerContent, siteProfile);

            string pageKey = KeyBuilder.PageKey(siteProfile.SiteDefinitionId, issuePage);
            issuePage.PageKey = pageKey;
            
            IssuePageContentIssue issuePageContentIssue = CreateIssuePageContentIssue(issuePage, contentIssue, isResolved);
            
            // TotalMissing grows only when the key is new and the issue is unresolved, so repeated
            // reports of one issue count once.
            if (context.ContentIssues.TryAdd(contentKey, contentIssue) && !isResolved)
            {
                context.ScanSiteStatus.TotalMissing += 1;
            }

            context.IssuePages.TryAdd(pageKey, issuePage);
            context.IssuePageContentIssues.TryAdd((pageKey, contentKey), issuePageContentIssue);
        }
        
        private IssuePageContentIssue CreateIssuePageContentIssue(IssuePage issuePage, ContentIssue contentIssue, bool isResolved)
        {
            IssuePageContentIssue issuePageContentIssue = new IssuePageContentIssue
            {
                ContentIssue = contentIssue,
                ContentKey = contentIssue.ContentKey,
                IssuePage = issuePage,
                PageKey = issuePage.PageKey,
                IsResolved = isResolved
            };
            return issuePageContentIssue;
        }

        /// <summary>
        /// Enums are stored as integers, a null generation type stays null, and the provider name
        /// comes from the owner's link, not the target's.
        /// </summary>
        private ContentIssue CreateContentIssueEntity(IContent ownerContent, IContent targetContent, Guid contentTypeGuid, string sourcePropertyName, string targetPropertyName, SiteProfile siteProfile, string ownerContentLanguage, string mainLanguage, GenerationType? generationType, ContentIssueType contentIssueType, PropertyCombinationType sourcePropertyCombinationType, string sourceContent)
        {
            ContentIssue contentIssue = new ContentIssue
            {
                SourceContent = sourceContent,
                OwnerContentId = ownerContent.ContentLink.ID,
                TargetContentId = targetContent.ContentLink.ID,
                OwnerContentLanguage = ownerContentLanguage,
                ContentTypeGuid = contentTypeGuid,
                SourcePropertyName = sourcePropertyName,
                TargetPropertyName = targetPropertyName,
                SiteProfile = siteProfile,
                MainLanguage = mainLanguage,
                GenerationType = (int?)generationType,
                ContentIssueType = (int)contentIssueType,
                SourcePropertyCombinationType = (int)sourcePropertyCombinationType,
                ProviderName = ownerContent.ContentLink.ProviderName
            };
            return contentIssue;
        }

        /// <summary>
        /// The page takes the scan's language and profile, with the name and provider name of the
        /// container content.
        /// </summary>
        private IssuePage CreateIssuePage(IContent containerContent, SiteProfile siteProfile)
        {
            IssuePage issuePage = new IssuePage
            {
                ContentReferenceId = containerContent.ContentLink.ID,
                Language = siteProfile.Language,
                SiteProfileId = siteProfile.Id,
                SiteProfile = siteProfile,
                PageName = containerContent.Name,
                ProviderName = containerContent.ContentLink.ProviderName
            };
            return issuePage;
        }
        
        /// <summary>
        /// Strips versions from each usage link so the caller loads content through its language
        /// selector. The EnumeratorCancellation attribute passes a token given to WithCancellation
        /// into the listing.
        /// </summary>
        private async IAsyncEnumerable<ContentReference?> GetUsageContentReferencesAsync(ContentType contentType, int languageBranchId, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
        {
            await foreach (ContentUsage contentUsage in _contentModelUsage
                .ListContentOfContentTypeAsync(contentType, _contentTypesToAnalyze.Values, languageBranchId, cancellationToken))
            {
                yield return contentUsage.ContentLink.ToReferenceWithoutVersion();
            }
        }
    }
}

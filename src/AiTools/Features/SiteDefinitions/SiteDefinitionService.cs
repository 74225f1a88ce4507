/*
 * Builds the list of sites the current user may work with for a site profile category, and also an
 * unfiltered site listing. GetSitesBasedOnPublishPermissionAsync resolves the user name, takes a
 * process-wide semaphore and hands off to GetSiteDefinitionModelsAsync. That method reuses a
 * per-user, per-category cache entry until the set of site ids or the content cache version
 * changes. On a rebuild a site is kept if its category rules let it through without a scan, or if
 * some content under its start page (and under its media roots, when media can carry the relevant
 * attributes) has a model type marked with one of the category's attribute types, or registered
 * through property configurations, and the user can publish that content. Static dictionaries
 * remember attribute checks per content type and registered types per category across all
 * instances.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Cache;
using EPiServer.Framework.TypeScanner;
using EPiServer.Personalization;
using EPiServer.Security;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.PropertyConfigurations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

internal class SiteDefinitionService : ISiteDefinitionService
{
    /// <summary>
    /// Makes rebuilds run one at a time across all instances and users.
    /// </summary>
    private static readonly SemaphoreSlim _lockObject = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Remembers whether a content type id, within a category, carries any of the attribute types;
    /// filled by HasOneOfAiAttributes.
    /// </summary>
    private static readonly ConcurrentDictionary<(int ContentTypeId, SiteProfileCategory Category), bool> _contentTypesHasAiAttribute = new();
    /// <summary>
    /// Model types registered through property configurations, per category; each category's entry
    /// is filled once by GetAllRegisteredTypes.
    /// </summary>
    private static readonly ConcurrentDictionary<SiteProfileCategory, List<Type>> _registeredTypesByCategory = new();

    private readonly IContentLoader _contentLoader;
    private readonly IContentAccessEvaluator _contentAccessEvaluator;
    private readonly IObjectInstanceCache _cache;
    private readonly ITypeScannerLookup _typeScannerLookup;
    private readonly IAiAttributeTypesResolver _aiAttributeTypesResolver;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly ISiteProvider _siteProvider;
    private readonly IContentCacheVersion _contentCacheVersion;

    public SiteDefinitionService(IContentLoader contentLoader,
        IContentAccessEvaluator contentAccessEvaluator,
        IObjectInstanceCache cache,
        ITypeScannerLookup typeScannerLookup,
        IAiAttributeTypesResolver aiAttributeTypesResolver,
        IContentTypeRepository contentTypeRepository,
        ISiteProvider siteProvider,
        IContentCacheVersion contentCacheVersion)
    {
        _contentLoader = contentLoader;
        _contentAccessEvaluator = contentAccessEvaluator;
        _cache = cache;
        _typeScannerLookup = typeScannerLookup;
        _aiAttributeTypesResolver = aiAttributeTypesResolver;
        _contentTypeRepository = contentTypeRepository;
        _siteProvider = siteProvider;
        _contentCacheVersion = contentCacheVersion;
    }

    /// <summary>
    /// User u1 and category value C give the key Sites_u1_C, so each user and category pair has its
    /// own entry.
    /// </summary>
    private static string BuildCacheKey(string user, SiteProfileCategory category) => $"Sites_{user}_{category}";

    public async Task<ListSiteDefinitionsResponse> GetAllAsync(GetSiteDefinitionInput input)
    {
        var sites = await GetSitesBasedOnPublishPermissionAsync(input.Category);

        return new ListSiteDefinitionsResponse { Data = sites };
    }

    public async Task<ListSiteDefinitionsResponse> ListAllAsync(ListAllSiteDefinitionsInput input)
    {
        // Unlike GetAllAsync, no permission or content check is applied; external sites are
        // dropped unless IncludeExternal is set.
        var allSites = (await _siteProvider.GetAllAsync())
            .Where(site => input.IncludeExternal || !site.IsExternal)
            .Select(FromSite);

        return new ListSiteDefinitionsResponse { Data = allSites };
    }

    public async Task<IEnumerable<SiteDefinitionModel>> GetSitesBasedOnPublishPermissionAsync(SiteProfileCategory siteProfileCategory)
    {
        // With no resolvable user name an empty list is returned, and neither the lock nor the
        // cache is touched.
        string? userName = PrincipalHelpers.GetEmailOrUsername(null);
        if (string.IsNullOrEmpty(userName))
        {
            return Array.Empty<SiteDefinitionModel>();
        }

        string cacheKey = BuildCacheKey(userName, siteProfileCategory);

        // The wait is released in the finally block even if the rebuild throws.
        await _lockObject.WaitAsync();
        try
        {
            return await GetSiteDefinitionModelsAsync(cacheKey, siteProfileCategory);
        }
        finally
        {
            _lockObject.Release();
        }
    }

    private async Task<IEnumerable<SiteDefinitionModel>> GetSiteDefinitionModelsAsync(string cacheKey, SiteProfileCategory category)
    {
        // Materialized once, so the id comparison and the per-site loop work on the same snapshot.
        List<Site> allSites = [.. await _siteProvider.GetAllAsync()];

        HashSet<Guid> incomingSiteIds = new(allSites.Select(s => s.Id));
        // SetEquals ignores order and duplicates, so only an added or removed site id counts as a
        // change.
        var cached = _cache.Get(cacheKey) as Tuple<long, HashSet<Guid>, IEnumerable<SiteDefinitionModel>>;
        bool isSiteSetChanged = cached == null || incomingSiteIds.SetEquals(cached.Item2) == false;
        bool versionChanged = cached == null || cached.Item1 != _contentCacheVersion.Version;
        var result = cached?.Item3;

        // Rebuilds when there is no cached entry, when the site ids differ from the last rebuild,
        // or when the content version has moved.
        if (result == null || isSiteSetChanged || versionChanged)
        {
            // Recorded before scanning and stored with the entry, so the next caller compares
            // against the state of this rebuild.
            long contentVersion = _contentCacheVersion.Version;
            List<Site> supportedSites = [];

            // The attribute types and the media decision depend only on the category, so they are
            // worked out once for all sites.
            Type[] attributeTypes = GetAttributeTypes(category);
            bool shouldScanMedia = ShouldScanMedia(attributeTypes);

            foreach (var site in allSites)
            {
                // A null SupportedCategories accepts every category; a non-null list without this
                // category skips the site.
                if (site.SupportedCategories != null && site.SupportedCategories.Contains(category) == false)
                {
                    continue;
                }

                // Sites without a start page, external sites and categories that are not
                // issue-scanner categories are accepted without scanning any content.
                if (site.StartPage == null || site.IsExternal || category.IsIssueScannerCategory() == false)
                {
                    supportedSites.Add(site);

                    continue;
                }

                // The start page itself is scanned, while the asset roots below contribute only
                // their descendants.
                var descendants = GetDescendants(site.StartPage, true);

                // Media roots are scanned only when some media type can carry one of the attribute
                // types.
                if (shouldScanMedia)
                {
                    if (site.GlobalAssetRoot != null)
                    {
                        descendants = descendants.Concat(GetDescendants(site.GlobalAssetRoot, false));
                    }

                    if (site.SiteAssetsRoot != null)
                    {
                        descendants = descendants.Concat(GetDescendants(site.SiteAssetsRoot, false));
                    }
                }

                // Descendants are enumerated lazily, so the break below stops loading content
                // after the first match.
                foreach (var descendant in descendants)
                {
                    var content = _contentLoader.Get<IContent>(descendant);

                    var contentType = _contentTypeRepository.Load(content.ContentTypeID);
                    var type = contentType.ModelType;

                    // Content types without a model class cannot be inspected by reflection and
                    // are passed over.
                    if (type == null)
                    {
                        continue;
                    }

                    // A site qualifies as soon as one item is both relevant to the category and
                    // publishable by the user; if the third descendant matches, the rest are never
                    // loaded.
                    if ((HasOneOfAiAttributes(content, type, category, attributeTypes) || IsContentTypeRegistered(type, category, attributeTypes))
                        && HasPublishPermission(content))
                    {
                        supportedSites.Add(site);

                        break;
                    }
                }
            }

            result = supportedSites.Select(FromSite);

            // Stored with an empty eviction policy, so the entry stays current only through the
            // site-id and version checks above.
            _cache.Insert(cacheKey, Tuple.Create(contentVersion, incomingSiteIds, result), CacheEvictionPolicy.Empty);
        }

        return result;
    }

    private static SiteDefinitionModel FromSite(Site site)
    {
        return new SiteDefinitionModel { SiteDefinitionId = site.Id, SiteName = site.Name };
    }

    /// <summary>
    /// Unions the attribute types resolved for every content issue type of the category and removes
    /// duplicates.
    /// </summary>
    private Type[] GetAttributeTypes(SiteProfileCategory category)
    {
        return category
            .ToContentIssueTypes()
            .SelectMany(contentIssueType => _aiAttributeTypesResolver.ResolveByContentIssueType((int)contentIssueType))
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Checks every type known to ITypeScannerLookup; with includeBaseType false, baseType itself
    /// is left out of the result.
    /// </summary>
    private IEnumerable<Type> GetDerivedTypes(Type baseType, bool includeBaseType = true)
    {
        return _typeScannerLookup.AllTypes.Where(t => baseType.IsAssignableFrom(t) && (includeBaseType || t != baseType));
    }

    /// <summary>
    /// Iterator: nothing is loaded until the caller enumerates, and the root, when included, is
    /// yielded before GetDescendents is called.
    /// </summary>
    private IEnumerable<ContentReference> GetDescendants(ContentReference rootPage, bool includeRoot = false)
    {
        if (includeRoot)
        {
            yield return rootPage;
        }

        foreach (var descendant in _contentLoader.GetDescendents(rootPage))
        {
            yield return descendant;
        }
    }

    /// <summary>
    /// Returns true when any property of MediaData or one of its subtypes carries one of the
    /// attribute types; otherwise it asks the property configurations.
    /// </summary>
    private bool ShouldScanMedia(params Type[] aiAttributes)
    {
        foreach (Type mediaType in GetDerivedTypes(typeof(MediaData)))
        {
            foreach (PropertyInfo pi in mediaType.GetProperties())
            {
                if (HasOneOfAiAttributes(pi, aiAttributes))
                {
                    return true;
                }
            }
        }

        return ShouldScanMediaByUsingPropertyConfigurations(aiAttributes);
    }

    /// <summary>
    /// Returns true when a property configuration for one of the attribute types targets a content
    /// type that is MediaData, or has a subtype that is.
    /// </summary>
    private bool ShouldScanMediaByUsingPropertyConfigurations(params Type[] aiAttributes)
    {
        foreach (PropertyConfiguration propertyConfiguration in PropertyConfigurationRegistry.PropertyConfigurations)
        {
            if (propertyConfiguration.AttributeType != null && aiAttributes.Contains(propertyConfiguration.AttributeType))
            {
                var contentType = _contentTypeRepository.Load(propertyConfiguration.ContentTypeGuid);

                if (contentType?.ModelType != null)
                {
                    IEnumerable<Type> derivedTypes = GetDerivedTypes(contentType.ModelType);

                    if (derivedTypes.Any(derivedType => typeof(MediaData).IsAssignableFrom(derivedType)))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Remembered by content type id and category, so each content type is reflected over once per
    /// category; TryAdd keeps the first stored value if two callers race.
    /// </summary>
    private bool HasOneOfAiAttributes(IContent content, Type type, SiteProfileCategory category, params Type[] aiAttributes)
    {
        var key = (content.ContentTypeID, category);

        if (_contentTypesHasAiAttribute.TryGetValue(key, out bool result))
        {
            return result;
        }

        result = HasOneOfAiAttributes(type, aiAttributes);
        _contentTypesHasAiAttribute.TryAdd(key, result);

        return result;
    }

    private bool HasOneOfAiAttributes(Type type, params Type[] aiAttributes)
    {
        return HasOneOfAiAttributes(type, aiAttributes, []);
    }

    /// <summary>
    /// Walks the type's public properties and recurses into block-typed properties; visitedTypes
    /// stops a block type that was already seen, or that refers back to itself, from being walked
    /// again.
    /// </summary>
    private bool HasOneOfAiAttributes(Type type, Type[] aiAttributes, HashSet<Type> visitedTypes)
    {
        // A type that was already visited returns false here and leaves the outcome to its first
        // visit.
        if (visitedTypes.Add(type) == false)
        {
            return false;
        }

        foreach (var pi in type.GetProperties())
        {
            if (HasOneOfAiAttributes(pi, aiAttributes))
            {
                return true;
            }

            // Collection properties are judged by their element type, so a list of some block type
            // recurses into that block type.
            var propertyType = pi.GetFirstGenericArgumentTypeOfCollection() ?? pi.PropertyType;
            // IsSubclassOf excludes BlockData itself, so only block subclasses are followed.
            if (propertyType.IsSubclassOf(typeof(BlockData)) 
                && HasOneOfAiAttributes(propertyType, aiAttributes, visitedTypes))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Looks up each attribute type on the property in turn and stops at the first one found; an
    /// empty array yields false.
    /// </summary>
    private bool HasOneOfAiAttributes(PropertyInfo propertyInfo, params Type[] aiAttributes)
    {
        foreach (var aiAttribute in aiAttributes)
        {
            if (propertyInfo.GetCustomAttribute(aiAttribute) != null)
            {
                return true;
            }
        }

        return false;
    }

    private bool IsContentTypeRegistered(Type type, SiteProfileCategory category, params Type[] aiAttributes)
    {
        return GetAllRegisteredTypes(category, aiAttributes).Any(x => x == type);
    }

    private List<Type> GetAllRegisteredTypes(SiteProfileCategory category, params Type[] aiAttributes)
    {
        // Keyed by category alone, so the attribute types passed on the first call for a category
        // fill the entry; these agree with GetAttributeTypes, which derives them only from the
        // category.
        return _registeredTypesByCategory.GetOrAdd(category, _ => LoadAllRegisteredTypes(aiAttributes));
    }

    /// <summary>
    /// For each configuration whose attribute type is among aiAttributes, adds the configured
    /// content type's model type and all of its subtypes; duplicates can appear and do not change
    /// the Any check.
    /// </summary>
    private List<Type> LoadAllRegisteredTypes(params Type[] aiAttributes)
    {
        var result = new List<Type>();
        foreach (PropertyConfiguration propertyConfiguration in PropertyConfigurationRegistry.PropertyConfigurations)
        {
            if (propertyConfiguration.AttributeType != null && aiAttributes.Contains(propertyConfiguration.AttributeType))
            {
                var contentType = _contentTypeRepository.Load(propertyConfiguration.ContentTypeGuid);

                if (contentType?.ModelType != null)
                {
                    var derivedTypes = GetDerivedTypes(contentType.ModelType);

                    result.AddRange(derivedTypes);
                }
            }
        }

        return result;
    }

    private bool HasPublishPermission(IContent content)
    {
        return _contentAccessEvaluator.HasAccess(content, null!, AccessLevel.Publish);
    }
}

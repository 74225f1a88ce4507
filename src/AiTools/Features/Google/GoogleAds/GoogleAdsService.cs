/*
 * Answers content-editor requests against the Google Ads REST API using service-account
 * credentials, and every public method first refuses the call with a translated message when OAuth
 * connection mode is configured. Account listing reads the accessible customers of each configured
 * service-account email, and the hierarchy walk descends manager accounts recursively from a login
 * customer. Keyword and daily metrics first resolve the content item to its site and that site's
 * mapping, which supplies the email, login customer, customer ID and currency. All GAQL reads go
 * through SearchAsync, which turns JSON rows into typed rows, and language constants are held in
 * the shared memory cache. Most failures are logged and returned as translated messages, while
 * cancellation is never caught.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using EPiServer.Framework.Localization;
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

/// <summary>
/// Holds no per-request state: each call builds its own GoogleAdsRequestContext, and the only
/// shared data is the language-constant list in the injected memory cache.
/// </summary>
internal class GoogleAdsService : IGoogleAdsService
{
    private readonly IGeneratedKeywordRepository _generatedKeywordRepository;
    private readonly ITargetKeywordRepository _targetKeywordRepository;
    private readonly DorvatixOptions _options;
    private readonly IGoogleAdsRestClient _googleAdsRestClient;
    private readonly IGoogleServiceAccountLoader _googleServiceAccountLoader;
    private readonly ILocalizationService _localizationService;
    private readonly ISiteMappingLoader _siteMappingLoader;
    private readonly UnifiedApplicationResolver _unifiedApplicationResolver;
    private readonly IAiAssistantMemoryCache _memoryCache;
    /// <summary>
    /// Filled lazily by the Logger property on first use, so constructing the service never touches
    /// LogManager.
    /// </summary>
    private ILogger? _logger;
    /// <summary>
    /// One key for every customer and site, so the language list read for whichever customer asks
    /// first serves all later callers until the entry expires.
    /// </summary>
    private const string _languageConstantsCacheKey = "GoogleAdsLanguageConstants:Rest";

    protected ILogger Logger
    {
        get { return _logger ??= LogManager.GetLogger(typeof(GoogleAdsService)); }
    }

    public GoogleAdsService(IGeneratedKeywordRepository generatedKeywordRepository, ITargetKeywordRepository targetKeywordRepository, DorvatixOptions options, IGoogleAdsRestClient googleAdsRestClient, IGoogleServiceAccountLoader googleServiceAccountLoader, ILocalizationService localizationService, ISiteMappingLoader siteMappingLoader, UnifiedApplicationResolver unifiedApplicationResolver, IAiAssistantMemoryCache memoryCache)
    {
        _generatedKeywordRepository = generatedKeywordRepository;
        _targetKeywordRepository = targetKeywordRepository;
        _options = options;
        _googleAdsRestClient = googleAdsRestClient;
        _googleServiceAccountLoader = googleServiceAccountLoader;
        _localizationService = localizationService;
        _siteMappingLoader = siteMappingLoader;
        _unifiedApplicationResolver = unifiedApplicationResolver;
        _memoryCache = memoryCache;
    }

    /// <summary>
    /// Returns one entry per accessible customer per service-account email, so a customer reachable
    /// from two emails appears twice, once under each email.
    /// </summary>
    public async Task<ListGoogleAdsCustomersResponse> ListCustomersAsync(CancellationToken cancellationToken)
    {
        if (_options.GoogleServices.UseOAuth)
        {
            return new ListGoogleAdsCustomersResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.NotSupportOAuth2Connection)
            };
        }

        var customers = new List<GoogleAdsCustomerModel>();
        // Each context carries no login customer ID, so the listing runs with the email's own
        // direct access.
        var clientContexts = await GetClientContextsAsync(cancellationToken);

        foreach (var clientContext in clientContexts)
        {
            // A failure for one email is logged and skipped, so the remaining emails still
            // contribute customers and the response stays successful.
            try
            {
                customers.AddRange(await GetCustomersAsync(clientContext.Client, clientContext.Email, cancellationToken));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        // Sorting by email, then name, then ID gives a stable order even when names are missing or
        // repeated.
        var data = customers
            .OrderBy(x => x.Email)
            .ThenBy(x => x.Name)
            .ThenBy(x => x.GoogleAdsCustomerId)
            .ToArray();

        return new ListGoogleAdsCustomersResponse
        {
            IsSuccess = true,
            Data = data
        };
    }

    public async Task<ListGoogleAdsCustomerHierarchyResponse> ListCustomerHierarchyAsync(ListGoogleAdsCustomerHierarchyInput input, bool includeManager, CancellationToken cancellationToken)
    {
        if (_options.GoogleServices.UseOAuth)
        {
            return new ListGoogleAdsCustomerHierarchyResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.NotSupportOAuth2Connection)
            };
        }

        try
        {
            // Customer IDs entered with dashes, such as "123-456-7890", become "1234567890" before
            // they are used as both the login and the queried customer.
            var loginCustomerId = NormalizeCustomerId(input.LoginCustomerId);
            var client = new GoogleAdsRequestContext(input.Email, loginCustomerId, null);
            // GetCustomerAsync swallows query errors, so an unreachable root still comes back with
            // only email and ID set and IsManager false; it is then listed at level 0 and no
            // descent happens.
            var rootCustomer = await GetCustomerAsync(client, input.Email, loginCustomerId, cancellationToken);

            var data = new List<GoogleAdsCustomerHierarchyModel>();
            // The root path falls back to the ID when the account has no descriptive name, and
            // every descendant path is built by appending to it.
            var rootPath = rootCustomer.Name ?? loginCustomerId;

            // With includeManager false a manager root is left out of the output, but its clients
            // below are still walked.
            if (includeManager || !rootCustomer.IsManager)
            {
                data.Add(ToHierarchyModel(rootCustomer, loginCustomerId, 0, rootPath));
            }

            if (rootCustomer.IsManager)
            {
                // The visited set starts with the login customer so that a client row pointing
                // back at the root can never restart the walk; child levels start at 1.
                await AddCustomerClientsAsync(client, input.Email, loginCustomerId, loginCustomerId, rootPath, 1, data, [loginCustomerId], includeManager, cancellationToken);
            }

            return new ListGoogleAdsCustomerHierarchyResponse
            {
                IsSuccess = true,
                Data = data
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Error(ex.Message, ex);
            return new ListGoogleAdsCustomerHierarchyResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.FailToGetCustomerHierarchy)
            };
        }
    }

    public async Task<GoogleAdsKeywordHistoricalMetricsResponse> GenerateKeywordHistoricalMetricsAsync(GenerateKeywordHistoricalMetricsInput input, CancellationToken cancellationToken)
    {
        if (_options.GoogleServices.UseOAuth)
        {
            return new GoogleAdsKeywordHistoricalMetricsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.NotSupportOAuth2Connection)
            };
        }

        // Stored keywords are read only when an audit page is given; without one, both lists are
        // empty and only an explicit keyword can be queried.
        var targetKeywords = input.AuditPageId is not null
            ? await _targetKeywordRepository.GetManyAsync(input.AuditPageId.Value, cancellationToken)
            : [];
        var generatedKeywords = input.AuditPageId is not null
            ? await _generatedKeywordRepository.GetManyAsync(input.AuditPageId.Value, cancellationToken: cancellationToken)
            : [];

        // With no explicit keyword, target and generated keywords are trimmed, blanks dropped and
        // case-insensitive duplicates removed, so "Shoes" and "shoes " are sent once; an explicit
        // keyword replaces the stored lists in the request.
        var keywords = string.IsNullOrWhiteSpace(input.Keyword)
            ? targetKeywords.Select(x => x.Keyword.Trim()).Concat(generatedKeywords.Select(x => x.Keyword.Trim())).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
            : [input.Keyword.Trim()];

        // An empty keyword list succeeds with empty results instead of calling the API.
        if (!keywords.Any())
        {
            return new GoogleAdsKeywordHistoricalMetricsResponse
            {
                IsSuccess = true,
                Data = new GoogleAdsKeywordHistoricalMetricsResults()
            };
        }

        var siteMapping = await GetSiteMappingForContentAsync(input.ContentId, cancellationToken);
        
        // A missing mapping, an unparsable content ID or an unresolved site all arrive here as
        // null and produce the same not-configured message.
        if (siteMapping is null || !siteMapping.HasValidGoogleAdsSettings())
        {
            return new GoogleAdsKeywordHistoricalMetricsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.GoogleAdsSettingIsNotConfigured)
            };
        }
        
        // The four period values must be set, because .Value on a null nullable throws before the
        // private overload's error handling is reached.
        var (response, error) = await GenerateKeywordHistoricalMetricsAsync(
            input.Language,
            input.StartYear!.Value,
            input.StartMonth!.Value,
            input.EndYear!.Value,
            input.EndMonth!.Value, siteMapping, keywords, cancellationToken);

        var allItems = new List<GoogleAdsKeywordHistoricalMetricsResult>();

        // On error the response half of the tuple is null, so the error has to be checked before
        // Results is read.
        if (!string.IsNullOrWhiteSpace(error))
        {
            return new GoogleAdsKeywordHistoricalMetricsResponse
            {
                IsSuccess = false,
                Message = error
            };
        }
        
        foreach (var result in response.Results)
        {
            // One API result can expand into several items, one per close variant plus the
            // representative text, all carrying the same metrics.
            allItems.AddRange(ToResults(result, siteMapping));
        }

        // Mevcut metrikleri allItems'tan al
        var finalTargetKeywordItems = new List<GoogleAdsKeywordHistoricalMetricsResult>();

        foreach (var targetKeyword in targetKeywords)
        {
            // Matching compares the stored keyword as saved, untrimmed, against every expanded
            // item, so a stored keyword can pick up the metrics of a close variant; unmatched
            // stored keywords are left out.
            var match = allItems.FirstOrDefault(x => string.Equals(targetKeyword.Keyword, x.Keyword, StringComparison.OrdinalIgnoreCase));
            if (match is not null)
            {
                // The copy swaps in the repository entity's Id so the caller can tie the metrics
                // back to the stored keyword row.
                finalTargetKeywordItems.Add(new GoogleAdsKeywordHistoricalMetricsResult
                {
                    Id = targetKeyword.Id,
                    AverageCpcMicros = match.AverageCpcMicros,
                    AvgMonthlySearches = match.AvgMonthlySearches,
                    CloseVariants = match.CloseVariants,
                    Competition = match.Competition,
                    CompetitionIndex = match.CompetitionIndex,
                    CurrencyCode = match.CurrencyCode,
                    HighTopOfPageBidMicros = match.HighTopOfPageBidMicros,
                    Keyword = match.Keyword,
                    LowTopOfPageBidMicros = match.LowTopOfPageBidMicros,
                    MonthlySearchVolumes = match.MonthlySearchVolumes
                });
            }
        }

        var finalGeneratedKeywordItems = new List<GoogleAdsKeywordHistoricalMetricsResult>();

        foreach (var generatedKeyword in generatedKeywords)
        {
            // Same case-insensitive first-match rule as for target keywords, applied to generated
            // keywords.
            var match = allItems.FirstOrDefault(x => string.Equals(generatedKeyword.Keyword, x.Keyword, StringComparison.OrdinalIgnoreCase));
            if (match is not null)
            {
                finalGeneratedKeywordItems.Add(new GoogleAdsKeywordHistoricalMetricsResult
                {
                    Id = generatedKeyword.Id,
                    AverageCpcMicros = match.AverageCpcMicros,
                    AvgMonthlySearches = match.AvgMonthlySearches,
                    CloseVariants = match.CloseVariants,
                    Competition = match.Competition,
                    CompetitionIndex = match.CompetitionIndex,
                    CurrencyCode = match.CurrencyCode,
                    HighTopOfPageBidMicros = match.HighTopOfPageBidMicros,
                    Keyword = match.Keyword,
                    LowTopOfPageBidMicros = match.LowTopOfPageBidMicros,
                    MonthlySearchVolumes = match.MonthlySearchVolumes
                });
            }
        }

        // Metrics holds every expanded item, while the two keyword lists hold only the matched
        // copies that carry stored IDs.
        return new GoogleAdsKeywordHistoricalMetricsResponse
        {
            IsSuccess = true,
            Data = new GoogleAdsKeywordHistoricalMetricsResults
            {
                Metrics = allItems,
                TargetKeywords = finalTargetKeywordItems,
                GeneratedKeywords = finalGeneratedKeywordItems
            }
        };
    }

    public async Task<GoogleAdsDailyMetricsResponse> GetDailyMetricsAsync(GetGoogleAdsDailyMetricsInput input, CancellationToken cancellationToken)
    {
        if (_options.GoogleServices.UseOAuth)
        {
            return new GoogleAdsDailyMetricsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.NotSupportOAuth2Connection)
            };
        }

        // Resolves the site's Google Ads account the same way as the keyword metrics, so both
        // reject unconfigured sites identically.
        var siteMapping = await GetSiteMappingForContentAsync(input.ContentId, cancellationToken);
        
        if (siteMapping is null || !siteMapping.HasValidGoogleAdsSettings())
        {
            return new GoogleAdsDailyMetricsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.GoogleAdsSettingIsNotConfigured)
            };
        }

        try
        {
            // Only the current range of the returned pair is used, and it drives both the buckets
            // and the query dates.
            var (_, currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);
            // Buckets are created for every day up front, so days with no ad activity still appear
            // with zero clicks and spend.
            var metricsByDate = CreateDailyMetricBuckets(currentRange.FromDate, currentRange.ToDate);
            var client = new GoogleAdsRequestContext(siteMapping.GoogleAdsEmail, siteMapping.GoogleAdsLoginCustomerId, null);
            var query = new GoogleAdsReadQuery
            {
                CustomerId = siteMapping.GoogleAdsCustomerId,
                Query = $"""
                    SELECT
                        segments.date,
                        metrics.clicks,
                        metrics.cost_micros
                    FROM keyword_view
                    {BuildDailyMetricsWhereClause(input, currentRange)}
                    ORDER BY segments.date
                    """
            };

            // keyword_view can return several rows for one date, one per keyword criterion, so
            // clicks and cost are summed into the day's bucket rather than assigned.
            await foreach (var row in SearchAsync(client, query, cancellationToken))
            {
                // Rows whose date fails to parse, or falls outside the pre-built buckets, are
                // skipped instead of adding new days.
                if (!DateTime.TryParse(row.Segments.Date, out var date) || !metricsByDate.TryGetValue(date.Date, out var bucket))
                {
                    continue;
                }

                bucket.AdClicks += row.Metrics.Clicks;
                bucket.AdSpendMicros += row.Metrics.CostMicros;
            }

            // The quality-score summary is a second query over the same range and keyword; with no
            // keyword it returns an empty summary without calling the API.
            var qualityScoreSummary = await GetQualityScoreSummaryAsync(client, siteMapping.GoogleAdsCustomerId, input.Keyword, currentRange, cancellationToken);

            // Currency is taken from the site mapping rather than from the rows, so spend micros
            // are labelled with the site's configured currency.
            return new GoogleAdsDailyMetricsResponse
            {
                IsSuccess = true,
                Data = metricsByDate.Values
                    .OrderBy(x => x.Date)
                    .Select(x => x.ToModel(siteMapping.GoogleAdsCurrencyCode))
                    .ToArray(),
                AverageQualityScore = qualityScoreSummary.AverageQualityScore,
                QualityScoreCriteriaCount = qualityScoreSummary.CriteriaCount
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Error(ex.Message, ex);
            return new GoogleAdsDailyMetricsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.FailToGetDailyMetrics)
            };
        }
    }

    /// <summary>
    /// Returns either a deserialized response with a null error, or a null response with a
    /// translated error, and never both.
    /// </summary>
    private async Task<(GoogleAdsHistoricalResponse Response, string? Error)> GenerateKeywordHistoricalMetricsAsync(string language, int startYear, int startMonth, int endYear, int endMonth, SiteMapping siteMapping, string[] keywords, CancellationToken cancellationToken = default)
    {
        try
        {
            var client = new GoogleAdsRequestContext(siteMapping.GoogleAdsEmail, siteMapping.GoogleAdsLoginCustomerId, null);
            // An unknown or blank language yields a null resource name, which is serialized into
            // the request as is.
            var languageResourceName = await GetLanguageResourceNameAsync(client, siteMapping.GoogleAdsCustomerId, language, cancellationToken);
            
            // Property names are written as given and then shaped by GoogleAdsReadJson.Options,
            // which is also used to read the response, so both directions share one naming policy.
            var request = JsonSerializer.SerializeToElement(new
            {
                keywords,
                language = languageResourceName,
                keywordPlanNetwork = "GOOGLE_SEARCH",
                // İsteğe bağlı: Dönemi kısıtla
                historicalMetricsOptions = new
                {
                    includeAverageCpc = true,
                    yearMonthRange = new
                    {
                        start = ToYearMonth(startYear, startMonth),
                        end = ToYearMonth(endYear, endMonth)
                    }
                }
            }, GoogleAdsReadJson.Options);

            var rawResponse = await _googleAdsRestClient.GenerateKeywordHistoricalMetricsAsync(client, siteMapping.GoogleAdsCustomerId, request, cancellationToken);
            // A JSON null body is turned into a JsonException so it lands in the catch below and
            // becomes the translated failure message.
            var response = JsonSerializer.Deserialize<GoogleAdsHistoricalResponse>(rawResponse, GoogleAdsReadJson.Options) ?? throw new JsonException("Missing Google Ads historical metrics.");
            return (response, null);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Error(ex.Message, ex);
            return (null!, _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.FailToGetKeywordHistoricalMetrics));
        }
    }

    /// <summary>
    /// Goes from content ID to site to site mapping, returning null at the first step that fails:
    /// an unparsable ID, no site for the content, or no mapping for that site.
    /// </summary>
    private async Task<SiteMapping?> GetSiteMappingForContentAsync(string contentId, CancellationToken cancellationToken)
    {
        if (!EPiServer.Core.ContentReference.TryParse(contentId, out var contentReference))
        {
            return null;
        }

        var application = _unifiedApplicationResolver.GetByContent(contentReference, true);

        if (application is null)
        {
            return null;
        }

        var siteMappings = await _siteMappingLoader.ListAsync();
        
        // If several mappings share a site definition ID, the first one listed wins.
        return siteMappings.FirstOrDefault(x => x.SiteDefinitionId == application.Id);
    }

    /// <summary>
    /// Runs synchronously and only wraps the result in a task; cancellation is checked once, before
    /// the emails are read.
    /// </summary>
    private Task<IReadOnlyCollection<GoogleAdsAccountContext>> GetClientContextsAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Each email gets a context with no login customer, which is what ListCustomersAsync needs
        // for direct access.
        return Task.FromResult<IReadOnlyCollection<GoogleAdsAccountContext>>([
            .. _googleServiceAccountLoader.GetClientEmails()
                .Select(email => new GoogleAdsAccountContext(new GoogleAdsRequestContext(email, null, null), email))
        ]);
    }

    /// <summary>
    /// Customer details are fetched one at a time, in the order the API listed the accessible
    /// resource names.
    /// </summary>
    private async Task<IEnumerable<GoogleAdsCustomerModel>> GetCustomersAsync(GoogleAdsRequestContext client, string email, CancellationToken cancellationToken)
    {
        // Resource names such as "customers/1234567890" are cut down to "1234567890", and blank
        // entries are dropped.
        var customerIds = (await _googleAdsRestClient.ListAccessibleCustomersAsync(client, cancellationToken))
            .Select(ParseCustomerIdFromResourceName)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToArray();

        var customers = new List<GoogleAdsCustomerModel>();

        foreach (var customerId in customerIds)
        {
            // GetCustomerAsync does not throw for query errors, so one unreadable customer still
            // adds a bare entry and the loop goes on.
            customers.Add(await GetCustomerAsync(client, email, customerId!, cancellationToken));
        }

        return customers;
    }

    private async Task<string?> GetFirstAccessibleCustomerIdAsync(GoogleAdsRequestContext client, CancellationToken cancellationToken)
    {
        return (await _googleAdsRestClient.ListAccessibleCustomersAsync(client, cancellationToken))
            .Select(ParseCustomerIdFromResourceName)
            .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
    }

    /// <summary>
    /// The model is seeded with email and ID before querying, so any failure other than
    /// cancellation still returns those two fields with name, manager flag, status and currency
    /// left unset.
    /// </summary>
    private async Task<GoogleAdsCustomerModel> GetCustomerAsync(GoogleAdsRequestContext client, string email, string customerId, CancellationToken cancellationToken)
    {
        var customer = new GoogleAdsCustomerModel
        {
            Email = email,
            GoogleAdsCustomerId = customerId
        };

        try
        {
            var query = new GoogleAdsReadQuery
            {
                CustomerId = customerId,
                Query = """
                    SELECT
                        customer.descriptive_name,
                        customer.manager,
                        customer.status,
                        customer.currency_code
                    FROM customer
                    LIMIT 1
                    """
            };

            // The query asks for one row and the loop stops after the first, so only one row is
            // read even if more arrive.
            await foreach (var row in SearchAsync(client, query, cancellationToken))
            {
                customer.Name = row.Customer.DescriptiveName;
                customer.IsManager = row.Customer.Manager;
                // Status and competition enum values from the API are turned into display text by
                // GoogleAdsReadJson.EnumDisplayName, so the models store readable strings.
                customer.Status = GoogleAdsReadJson.EnumDisplayName(row.Customer.Status);
                customer.CurrencyCode = row.Customer.CurrencyCode;
                break;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return customer;
        }

        return customer;
    }

    /// <summary>
    /// Walks the tree depth-first, but only after each manager's whole client list is read, so
    /// every customer at one manager's level is added before any of its sub-managers is descended.
    /// </summary>
    private async Task AddCustomerClientsAsync(GoogleAdsRequestContext client, string email, string loginCustomerId, string managerCustomerId, string parentPath, int level, List<GoogleAdsCustomerHierarchyModel> customers, HashSet<string> visitedManagerCustomerIds, bool includeManager, CancellationToken cancellationToken)
    {
        // The query runs against the manager being expanded, not the login customer, while the
        // context keeps the login customer for authorization.
        var query = new GoogleAdsReadQuery
        {
            CustomerId = managerCustomerId,
            Query = """
                SELECT
                    customer_client.client_customer,
                    customer_client.id,
                    customer_client.descriptive_name,
                    customer_client.manager,
                    customer_client.status,
                    customer_client.currency_code
                FROM customer_client
                WHERE customer_client.status = ENABLED
                ORDER BY customer_client.descriptive_name
                """
        };

        var childManagers = new List<GoogleAdsCustomerHierarchyModel>();

        await foreach (var row in SearchAsync(client, query, cancellationToken))
        {
            var customerClient = row.CustomerClient;
            var customerId = customerClient.Id.ToString();

            // customer_client also returns the queried manager itself, so that row is skipped to
            // stop it listing itself as its own child.
            if (customerId == managerCustomerId)
            {
                continue;
            }

            var name = customerClient.DescriptiveName;
            // Paths grow with " / " separators, so a client named Shop under root Agency becomes
            // "Agency / Shop", and an unnamed client contributes its ID instead.
            var path = $"{parentPath} / {(string.IsNullOrWhiteSpace(name) ? customerId : name)}";
            var hierarchyCustomer = new GoogleAdsCustomerHierarchyModel
            {
                Email = email,
                LoginCustomerId = loginCustomerId,
                GoogleAdsCustomerId = customerId,
                Name = name,
                IsManager = customerClient.Manager,
                Status = GoogleAdsReadJson.EnumDisplayName(customerClient.Status),
                CurrencyCode = customerClient.CurrencyCode,
                Level = level,
                Path = path
            };

            // Managers are recorded for descent whether or not they are shown, so excluding
            // managers hides only their own rows, not their clients.
            if (includeManager || !hierarchyCustomer.IsManager)
            {
                customers.Add(hierarchyCustomer);
            }

            if (hierarchyCustomer.IsManager)
            {
                childManagers.Add(hierarchyCustomer);
            }
        }

        foreach (var childManager in childManagers)
        {
            // HashSet.Add returns false for a manager already expanded, so a manager reachable
            // along two paths or through a cycle is expanded only once.
            if (!visitedManagerCustomerIds.Add(childManager.GoogleAdsCustomerId!))
            {
                continue;
            }

            // The child manager's full path becomes the parent path, so nested clients read like
            // "Agency / Region / Shop" at level 2.
            await AddCustomerClientsAsync(client, email, loginCustomerId, childManager.GoogleAdsCustomerId!, childManager.Path!, level + 1, customers, visitedManagerCustomerIds, includeManager, cancellationToken);
        }
    }

    /// <summary>
    /// Used only for the root customer, which is why level and path are passed in rather than
    /// derived.
    /// </summary>
    private static GoogleAdsCustomerHierarchyModel ToHierarchyModel(GoogleAdsCustomerModel customer, string loginCustomerId, int level, string path)
    {
        return new GoogleAdsCustomerHierarchyModel
        {
            Email = customer.Email,
            LoginCustomerId = loginCustomerId,
            GoogleAdsCustomerId = customer.GoogleAdsCustomerId,
            Name = customer.Name,
            IsManager = customer.IsManager,
            Status = customer.Status,
            CurrencyCode = customer.CurrencyCode,
            Level = level,
            Path = path
        };
    }

    /// <summary>
    /// Always filters by the date range and adds an exact keyword-text filter only when a non-blank
    /// keyword was given.
    /// </summary>
    private static string BuildDailyMetricsWhereClause(GetGoogleAdsDailyMetricsInput input, DateRange currentRange)
    {
        var conditions = new List<string>
        {
            $"segments.date BETWEEN '{currentRange.FromDate:yyyy-MM-dd}' AND '{currentRange.ToDate:yyyy-MM-dd}'"
        };

        var keyword = input.Keyword?.Trim();

        if (!string.IsNullOrWhiteSpace(keyword))
        {
            // The keyword is quoted and escaped before being placed into GAQL, so a keyword such
            // as O'Brien is sent as 'O\'Brien'.
            conditions.Add($"ad_group_criterion.keyword.text = '{EscapeGaqlString(keyword)}'");
        }
        
        // Joining with a newline and indent keeps the clause aligned with the surrounding
        // raw-string query, for example "WHERE segments.date BETWEEN '2024-01-01' AND
        // '2024-01-07'" followed by an indented AND keyword line.
        return $"WHERE {string.Join($"{Environment.NewLine}                    AND ", conditions)}";
    }

    /// <summary>
    /// Averages per keyword criterion first and then across criteria, so a criterion with many days
    /// of data weighs no more than one with few.
    /// </summary>
    private async Task<GoogleAdsQualityScoreSummaryModel> GetQualityScoreSummaryAsync(GoogleAdsRequestContext client, string customerId, string keyword, DateRange currentRange, CancellationToken cancellationToken)
    {
        var normalizedKeyword = keyword?.Trim();

        if (string.IsNullOrWhiteSpace(normalizedKeyword))
        {
            return new GoogleAdsQualityScoreSummaryModel();
        }

        var query = new GoogleAdsReadQuery
        {
            CustomerId = customerId,
            Query = $"""
                SELECT
                    segments.date,
                    ad_group_criterion.resource_name,
                    metrics.historical_quality_score
                FROM keyword_view
                WHERE segments.date BETWEEN '{currentRange.FromDate:yyyy-MM-dd}' AND '{currentRange.ToDate:yyyy-MM-dd}'
                    AND ad_group_criterion.keyword.text = '{EscapeGaqlString(normalizedKeyword)}'
                    AND ad_group_criterion.status != REMOVED
                """
        };

        // Scores are grouped by criterion resource name and then by day, so a repeated row for the
        // same criterion and day replaces the earlier score instead of counting twice.
        var qualityScoresByCriterion = new Dictionary<string, Dictionary<DateTime, decimal>>(StringComparer.OrdinalIgnoreCase);

        await foreach (var row in SearchAsync(client, query, cancellationToken))
        {
            var adGroupCriterion = row.AdGroupCriterion?.ResourceName;

            // Rows with unparsable dates, no quality score, or no criterion resource name are
            // skipped and never count toward CriteriaCount.
            if (!DateTime.TryParse(row.Segments.Date, out var date))
            {
                continue;
            }

            if (!row.Metrics.HistoricalQualityScore.HasValue || string.IsNullOrWhiteSpace(adGroupCriterion))
            {
                continue;
            }

            if (!qualityScoresByCriterion.TryGetValue(adGroupCriterion, out var scoresByDate))
            {
                scoresByDate = [];
                qualityScoresByCriterion[adGroupCriterion] = scoresByDate;
            }

            scoresByDate[date.Date] = row.Metrics.HistoricalQualityScore.Value;
        }

        // Example: criterion A scores 6 and 8 on two days, averaging 7, and criterion B scores 5
        // on one day; the summary is (7 + 5) / 2 = 6 with CriteriaCount 2.
        var dailyAverageScores = qualityScoresByCriterion
            .Values
            .Where(scoresByDate => scoresByDate.Count > 0)
            .Select(scoresByDate => scoresByDate.Values.Sum() / scoresByDate.Count)
            .ToArray();

        // With no usable rows the average stays null rather than zero, so an unscored keyword is
        // kept apart from a score of zero.
        return new GoogleAdsQualityScoreSummaryModel
        {
            AverageQualityScore = dailyAverageScores.Length == 0 ? null : dailyAverageScores.Sum() / dailyAverageScores.Length,
            CriteriaCount = dailyAverageScores.Length
        };
    }

    /// <summary>
    /// Backslashes are doubled before apostrophes are escaped; in the other order the backslash
    /// added for an apostrophe would itself be doubled.
    /// </summary>
    private static string EscapeGaqlString(string value)
    {
        return value.Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// A cache hit returns the stored list without a query; a miss reads all targetable languages
    /// using the caller's customer and context.
    /// </summary>
    private async Task<IReadOnlyCollection<GoogleAdsLanguageConstantModel>> GetLanguageConstantsAsync(GoogleAdsRequestContext client, string customerId, CancellationToken cancellationToken)
    {
        if (_memoryCache.Get(_languageConstantsCacheKey) is IReadOnlyCollection<GoogleAdsLanguageConstantModel> cachedValue)
        {
            return cachedValue;
        }

        var query = new GoogleAdsReadQuery
        {
            CustomerId = customerId,
            Query = """
                SELECT
                    language_constant.resource_name,
                    language_constant.id,
                    language_constant.code,
                    language_constant.name,
                    language_constant.targetable
                FROM language_constant
                WHERE language_constant.targetable = true
                ORDER BY language_constant.name
                """
        };

        var languageConstants = new List<GoogleAdsLanguageConstantModel>();

        await foreach (var row in SearchAsync(client, query, cancellationToken))
        {
            languageConstants.Add(new GoogleAdsLanguageConstantModel
            {
                ResourceName = row.LanguageConstant.ResourceName,
                Id = row.LanguageConstant.Id,
                Code = row.LanguageConstant.Code,
                Name = row.LanguageConstant.Name,
                Targetable = row.LanguageConstant.Targetable
            });
        }

        // The entry is stored with size 1024 toward the cache's size limit and kept for 30 days,
        // and an empty result is cached like any other.
        _memoryCache.SetWithSize(_languageConstantsCacheKey, languageConstants, 1024, TimeSpan.FromDays(30));

        return languageConstants;
    }

    /// <summary>
    /// Tries the Google Ads form of the requested code first and then the bare parent code,
    /// returning null when neither matches.
    /// </summary>
    private async Task<string?> GetLanguageResourceNameAsync(GoogleAdsRequestContext client, string customerId, string? languageCode, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(languageCode))
        {
            return null;
        }

        var languageConstants = await GetLanguageConstantsAsync(client, customerId, cancellationToken);
        var requestedLanguageCode = NormalizeLanguageCode(languageCode);
        var parentLanguageCode = GetParentLanguageCode(requestedLanguageCode);
        // Example: "nb_NO" normalizes to "nb-no", whose parent is "nb", and the table maps it to
        // "no"; "en-GB" passes through unchanged, and if no constant has code "en-gb" the parent
        // fallback below finds "en".
        var googleAdsLanguageCode = ToGoogleAdsLanguageCode(requestedLanguageCode) ?? ToGoogleAdsLanguageCode(parentLanguageCode);
        var match = languageConstants.FirstOrDefault(x => string.Equals(NormalizeLanguageCode(x.Code), googleAdsLanguageCode, StringComparison.OrdinalIgnoreCase))
            ?? languageConstants.FirstOrDefault(x => string.Equals(NormalizeLanguageCode(x.Code), parentLanguageCode, StringComparison.OrdinalIgnoreCase));

        return match?.ResourceName;
    }

    /// <summary>
    /// Trims, turns underscores into dashes and lowercases, so "zh_Hant" and "zh-hant" compare
    /// equal; null becomes an empty string.
    /// </summary>
    private static string NormalizeLanguageCode(string? languageCode)
    {
        return languageCode?.Trim().Replace("_", "-").ToLowerInvariant() ?? string.Empty;
    }

    /// <summary>
    /// Returns the text before the first dash, or the whole code when there is no dash or the code
    /// starts with one.
    /// </summary>
    private static string GetParentLanguageCode(string languageCode)
    {
        var separatorIndex = languageCode.IndexOf('-');
        return separatorIndex > 0 ? languageCode[..separatorIndex] : languageCode;
    }

    /// <summary>
    /// Maps codes whose Google Ads form differs from the site's culture code; every other non-empty
    /// code is returned unchanged, and only an empty code gives null.
    /// </summary>
    private static string? ToGoogleAdsLanguageCode(string languageCode)
    {
        return languageCode switch
        {
            "nb" or "nn" or "nb-no" or "nn-no" => "no",
            "he" or "he-il" => "iw",
            "fil" or "fil-ph" => "tl",
            "zh" or "zh-cn" or "zh-sg" or "zh-hans" => "zh-cn",
            "zh-tw" or "zh-hk" or "zh-mo" or "zh-hant" => "zh-tw",
            "" => null,
            _ => languageCode
        };
    }

    /// <summary>
    /// Takes the text after the last slash, so "customers/1234567890" gives "1234567890", and a
    /// value without a slash is returned whole.
    /// </summary>
    private static string? ParseCustomerIdFromResourceName(string? resourceName)
    {
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return null;
        }

        var separatorIndex = resourceName.LastIndexOf('/');
        return separatorIndex < 0 ? resourceName : resourceName[(separatorIndex + 1)..];
    }

    private static string NormalizeCustomerId(string customerId)
    {
        return customerId.Replace("-", string.Empty).Trim();
    }

    /// <summary>
    /// Builds the year-month object for the request; the month becomes its uppercased invariant
    /// English name, so 3 turns into "MARCH".
    /// </summary>
    private static object ToYearMonth(int year, int month)
    {
        // An out-of-range year or month throws, and the caller's catch turns that into the
        // translated historical-metrics failure.
        if (year <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(year));
        }

        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(month));
        }

        return new
        {
            year,
            month = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month).ToUpperInvariant()
        };
    }

    /// <summary>
    /// Expands one API result into one item for each close variant plus one for the representative
    /// text, all sharing the same metrics and the same variant list.
    /// </summary>
    private static IEnumerable<GoogleAdsKeywordHistoricalMetricsResult> ToResults(GoogleAdsHistoricalResult result, SiteMapping siteMapping)
    {
        var metrics = result.KeywordMetrics;
        var variants = result.CloseVariants
            .Select(x => new GoogleAdsKeywordHistoricalMetricsResult.CloseVariant { Keyword = x })
            .ToList();
        // The representative text is appended last and flagged, so the shared variant list always
        // names which keyword the metrics were reported for.
        variants.Add(new GoogleAdsKeywordHistoricalMetricsResult.CloseVariant { Keyword = result.Text, IsRepresentative = true });

        // Example: text "running shoes" with close variant "running shoe" yields two items, each
        // listing both variants; with no close variants it yields one item with an empty variant
        // list.
        return variants.Select(x => new GoogleAdsKeywordHistoricalMetricsResult
        {
            Keyword = x.Keyword,
            CloseVariants = result.CloseVariants.Count > 0 ? variants : [],
            AvgMonthlySearches = metrics?.AvgMonthlySearches,
            Competition = metrics is null ? null : GoogleAdsReadJson.EnumDisplayName(metrics.Competition),
            CompetitionIndex = metrics?.CompetitionIndex,
            LowTopOfPageBidMicros = metrics?.LowTopOfPageBidMicros,
            HighTopOfPageBidMicros = metrics?.HighTopOfPageBidMicros,
            AverageCpcMicros = metrics?.AverageCpcMicros,
            CurrencyCode = siteMapping.GoogleAdsCurrencyCode,
            MonthlySearchVolumes = metrics?.MonthlySearchVolumes
                .Select(x => new GoogleAdsMonthlySearchVolume
                {
                    Year = x.Year,
                    Month = GoogleAdsReadJson.EnumDisplayName(x.Month),
                    MonthlySearches = x.MonthlySearches
                })
                .ToArray() ?? []
        });
    }

    /// <summary>
    /// Both ends are inclusive and times of day are dropped, so 1 to 3 of a month gives three
    /// buckets, and a start later than the end gives none.
    /// </summary>
    private static Dictionary<DateTime, GoogleAdsDailyMetricBucket> CreateDailyMetricBuckets(DateTime fromDate, DateTime toDate)
    {
        var buckets = new Dictionary<DateTime, GoogleAdsDailyMetricBucket>();

        for (var date = fromDate.Date; date <= toDate.Date; date = date.AddDays(1))
        {
            buckets[date] = new GoogleAdsDailyMetricBucket
            {
                Date = date
            };
        }

        return buckets;
    }

    /// <summary>
    /// EnumeratorCancellation lets a token passed through WithCancellation reach the REST client
    /// along with the one passed directly.
    /// </summary>
    private async IAsyncEnumerable<GoogleAdsReadRow> SearchAsync(GoogleAdsRequestContext context, GoogleAdsReadQuery request, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var element in _googleAdsRestClient.SearchAsync(context, request.CustomerId, request.Query, cancellationToken))
        {
            // A JSON null row raises JsonException, which ends the enumeration and is handled by
            // the caller's catch.
            yield return JsonSerializer.Deserialize<GoogleAdsReadRow>(element, GoogleAdsReadJson.Options) ?? throw new JsonException("Missing Google Ads search row.");
        }
    }
}

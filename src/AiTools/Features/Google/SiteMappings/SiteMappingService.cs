/*
 * Links CMS sites to a Search Console site, a GA4 property stream and a Google Ads customer. Each
 * update first checks the chosen Google item against what the account can see and copies its
 * display names into the mapping; a disconnect clears one service's fields. The site list shows
 * every CMS site with its mapping, if any. After each change the loader cache is dropped, and a GA4
 * change also starts a new dashboard cache generation for the mapping.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

internal class SiteMappingService(
    DorvatixOptions options,
    ISiteMappingRepository repository,
    ISiteMappingLoader loader,
    IUnifiedApplicationRepository applicationRepository,
    IGoogleSiteService googleSiteService,
    IGoogleAnalyticsAdminService adminService,
    IGoogleAnalyticsDataService dataService,
    IGoogleAdsService googleAdsService,
    GoogleAnalyticsDataCacheKeyHelper cacheKeyHelper,
    ILocalizationService localizationService) : ISiteMappingService
{
    private readonly ILogger _logger = LogManager.GetLogger(typeof(SiteMappingService));

    public async Task<ListSiteMappingsResponse> ListSiteMappingsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            return new ListSiteMappingsResponse { IsSuccess = true, Data = await ListModelsAsync() };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.Error(exception.Message, exception);
            return new ListSiteMappingsResponse { IsSuccess = false, Message = Translate(() => LocalizationResources.SeoManager.FailToGetGoogleSiteMappings) };
        }
    }

    /// <summary>
    /// Loads the site's mapping or starts a new one, refuses to switch to a different Search
    /// Console URL, then checks that the URL and e-mail pair is one the connected account lists
    /// before saving. Saving the same URL again, compared ignoring case, is allowed, for example to
    /// change the e-mail. SiteDefinitionId must be set; a null value throws here, outside any
    /// catch.
    /// </summary>
    public async Task<UpdateSiteMappingResponse> UpdateGscMappingAsync(UpdateGscMappingInput input, CancellationToken cancellationToken = default)
    {
        var mapping = await GetOrCreateAsync(input.SiteDefinitionId!.Value);
        // A site already linked to one Search Console site must be disconnected before it is
        // linked to another, because the synced keyword and page data belong to the old one.
        if (!string.IsNullOrWhiteSpace(mapping.GscUrl) && !string.Equals(mapping.GscUrl, input.Url, StringComparison.OrdinalIgnoreCase))
        {
            return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.UpdateExistingSiteMappingIsNotAllowed);
        }

        // The URL must equal a listed site's URL exactly, while the e-mail is matched ignoring
        // case. A failed list call, or null Data, makes the comparison not true and so counts as
        // invalid.
        var sites = await googleSiteService.ListSitesAsync(cancellationToken);
        if (!sites.IsSuccess || sites.Data?.Any(x => x.Url == input.Url && string.Equals(x.Email, input.Email, StringComparison.OrdinalIgnoreCase)) != true)
        {
            return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.InvalidSiteMapping);
        }

        // Null unless OAuth is in use (see CurrentUserId), so with OAuth off any earlier user id
        // is cleared on save.
        mapping.GscCmsUserId = CurrentUserId();
        mapping.GscUrl = input.Url;
        mapping.GscEmail = input.Email;
        return await SaveAsync<UpdateSiteMappingResponse>(mapping, cancellationToken);
    }

    /// <summary>
    /// Validates the account, then the property, the data stream and, if one is given, the country.
    /// Each lookup is scoped by the ids and e-mail checked before it, and the first missing item
    /// returns its own message. The mapping is read only after every check passes, so a rejected
    /// update never touches storage.
    /// </summary>
    public async Task<UpdateSiteMappingResponse> UpdateGaMappingAsync(UpdateGaMappingInput input, CancellationToken cancellationToken = default)
    {
        var accounts = await adminService.ListAccountsAsync(cancellationToken);
        var account = accounts.Data?.FirstOrDefault(x => x.AccountId == input.AccountId && string.Equals(x.Email, input.Email, StringComparison.OrdinalIgnoreCase));
        if (account is null)
        {
            return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.GoogleAnalytics.GoogleAnalyticAccountNotFound);
        }

        var properties = await adminService.ListPropertiesAsync(new ListGoogleAnalyticsPropertiesRequest { GoogleAnalyticAccountId = input.AccountId, Email = input.Email }, cancellationToken);
        var property = properties.Data?.FirstOrDefault(x => x.PropertyId == input.PropertyId);
        if (property is null)
        {
            return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.GoogleAnalytics.GoogleAnalyticPropertyNotFound);
        }

        var dataStreams = await adminService.ListPropertyDataStreamsAsync(new ListGoogleAnalyticsPropertyDataStreamsRequest { PropertyId = input.PropertyId, Email = input.Email }, cancellationToken);
        var dataStream = dataStreams.Data?.FirstOrDefault(x => x.DataStreamId == input.DataStreamId);
        if (dataStream is null)
        {
            return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.GoogleAnalytics.GoogleAnalyticPropertyDataStreamsNotFound);
        }

        GoogleCountryModel? country = null;
        // The country is optional. A blank CountryId skips the lookup and leaves country null,
        // which clears any stored country at the two assignments below.
        if (!string.IsNullOrWhiteSpace(input.CountryId))
        {
            var countries = await dataService.ListPropertyCountriesAsync(new ListGoogleAnalyticsPropertyCountriesRequest { PropertyId = input.PropertyId, Email = input.Email }, cancellationToken);
            country = countries.Data?.FirstOrDefault(x => x.Id == input.CountryId);
            if (country is null)
            {
                return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.GoogleAnalytics.GoogleAnalyticPropertyCountryNotFound);
            }
        }

        var mapping = await GetOrCreateAsync(input.SiteDefinitionId!.Value);
        mapping.GaCmsUserId = CurrentUserId();
        mapping.GaEmail = input.Email;
        // The URL comes from the data stream's DefaultUri, not from the input, so it always
        // matches the chosen stream.
        mapping.GaUrl = dataStream.DefaultUri;
        mapping.GaAccountId = account.AccountId;
        mapping.GaAccountDisplayName = account.DisplayName;
        mapping.GaPropertyId = property.PropertyId;
        mapping.GaPropertyDisplayName = property.DisplayName;
        mapping.GaDataStreamId = dataStream.DataStreamId;
        mapping.GaDataStreamDisplayName = dataStream.DisplayName;
        mapping.GaCountryId = country?.Id;
        mapping.GaCountry = country?.Name;
        return await SaveAsync<UpdateSiteMappingResponse>(mapping, cancellationToken);
    }

    /// <summary>
    /// The login customer is checked first, then the customer, and each failure has its own
    /// message. The display names, manager flag and currency are copied from the resolved customer
    /// rather than taken from the input.
    /// </summary>
    public async Task<UpdateSiteMappingResponse> UpdateGoogleAdsMappingAsync(UpdateGoogleAdsMappingInput input, CancellationToken cancellationToken = default)
    {
        var resolved = await ResolveGoogleAdsCustomerAsync(input, cancellationToken);
        if (!resolved.IsLoginCustomerValid)
        {
            return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.GoogleAds.LoginCustomerIdNotFound);
        }

        if (resolved.Customer is null)
        {
            return Failure<UpdateSiteMappingResponse>(() => LocalizationResources.SeoManager.GoogleAds.CustomerIdNotFound);
        }

        var mapping = await GetOrCreateAsync(input.SiteDefinitionId!.Value);
        mapping.GoogleAdsCmsUserId = CurrentUserId();
        mapping.GoogleAdsEmail = input.Email;
        mapping.GoogleAdsCustomerId = resolved.Customer.GoogleAdsCustomerId;
        mapping.GoogleAdsCustomerName = resolved.Customer.Name;
        mapping.GoogleAdsCustomerIsManager = resolved.Customer.IsManager;
        mapping.GoogleAdsCurrencyCode = resolved.Customer.CurrencyCode;
        // When the hierarchy did not include the login customer, the id from the input is kept and
        // its name is stored as null.
        mapping.GoogleAdsLoginCustomerId = resolved.LoginCustomer?.GoogleAdsCustomerId ?? input.GoogleAdsLoginCustomerId;
        mapping.GoogleAdsLoginCustomerName = resolved.LoginCustomer?.Name;
        return await SaveAsync<UpdateSiteMappingResponse>(mapping, cancellationToken);
    }

    /// <summary>
    /// Keeps the row and nulls only the chosen service's fields, so links to the other services
    /// stay. A missing mapping is a failure. A ServiceType outside the switch saves the mapping
    /// unchanged.
    /// </summary>
    public async Task<DisconnectSiteMappingResponse> DisconnectAsync(Guid siteDefinitionId, ServiceType type, CancellationToken cancellationToken = default)
    {
        var mapping = await repository.GetAsync(siteDefinitionId, cancellationToken);
        if (mapping is null)
        {
            return Failure<DisconnectSiteMappingResponse>(() => LocalizationResources.SeoManager.SiteMappingNotFound);
        }

        switch (type)
        {
            case ServiceType.GoogleSearchConsole:
                // A chained assignment works right to left, so all three fields end up null.
                mapping.GscCmsUserId = mapping.GscUrl = mapping.GscEmail = null;
                break;
            case ServiceType.GoogleAnalytics:
                mapping.GaCmsUserId = mapping.GaEmail = mapping.GaUrl = mapping.GaAccountId = mapping.GaAccountDisplayName = null;
                mapping.GaPropertyId = mapping.GaPropertyDisplayName = mapping.GaDataStreamId = mapping.GaDataStreamDisplayName = null;
                mapping.GaCountryId = mapping.GaCountry = null;
                break;
            case ServiceType.GoogleAds:
                mapping.GoogleAdsCmsUserId = mapping.GoogleAdsEmail = mapping.GoogleAdsCustomerId = mapping.GoogleAdsCustomerName = null;
                mapping.GoogleAdsLoginCustomerId = mapping.GoogleAdsLoginCustomerName = mapping.GoogleAdsCurrencyCode = null;
                mapping.GoogleAdsCustomerIsManager = null;
                break;
        }

        return await SaveAsync<DisconnectSiteMappingResponse>(mapping, cancellationToken);
    }

    /// <summary>
    /// The login customer must be one of the customers the account can reach, and the customer
    /// must be in the hierarchy below that login customer (the login customer itself included).
    /// </summary>
    private async Task<ResolvedGoogleAdsCustomerMapping> ResolveGoogleAdsCustomerAsync(UpdateGoogleAdsMappingInput input, CancellationToken cancellationToken)
    {
        var customers = await googleAdsService.ListCustomersAsync(cancellationToken);
        // The login customer must be listed for the same e-mail, which is compared ignoring case.
        // Null Data fails the check.
        if (customers.Data?.Any(x => x.GoogleAdsCustomerId == input.GoogleAdsLoginCustomerId && string.Equals(x.Email, input.Email, StringComparison.OrdinalIgnoreCase)) != true)
        {
            return ResolvedGoogleAdsCustomerMapping.InvalidLoginCustomer();
        }

        // The hierarchy is read from the login customer down, so a customer found in it is
        // reachable through that login customer.
        var hierarchy = await googleAdsService.ListCustomerHierarchyAsync(new ListGoogleAdsCustomerHierarchyInput { Email = input.Email, LoginCustomerId = input.GoogleAdsLoginCustomerId }, true, cancellationToken);
        var loginCustomer = hierarchy.Data?.FirstOrDefault(x => x.GoogleAdsCustomerId == input.GoogleAdsLoginCustomerId);
        var customer = hierarchy.Data?.FirstOrDefault(x => x.GoogleAdsCustomerId == input.GoogleAdsCustomerId);
        // A missing customer still passes on the login customer that was found.
        return customer is null
            ? ResolvedGoogleAdsCustomerMapping.InvalidCustomer(loginCustomer)
            : ResolvedGoogleAdsCustomerMapping.ValidCustomer(customer, loginCustomer);
    }

    /// <summary>
    /// A site with no stored mapping gets a new one with only SiteDefinitionId set; SaveAsync
    /// inserts it when its Id is Guid.Empty.
    /// </summary>
    private async Task<SiteMapping> GetOrCreateAsync(Guid siteDefinitionId)
        => await repository.GetAsync(siteDefinitionId) ?? new SiteMapping { SiteDefinitionId = siteDefinitionId };

    /// <summary>
    /// Inserts a new mapping or writes every column of an existing one, then answers with the
    /// refreshed site list.
    /// </summary>
    private async Task<T> SaveAsync<T>(SiteMapping mapping, CancellationToken cancellationToken) where T : Models.Responses.ListResponse<SiteMappingModel>, new()
    {
        try
        {
            // For a new row, the id returned by the insert is stored on the mapping so the
            // dashboard cache call below uses the real id.
            if (mapping.Id == Guid.Empty)
            {
                mapping.Id = await repository.InsertAsync(mapping, cancellationToken: cancellationToken);
            }
            else
            {
                // Takes every public writable property declared on SiteMapping itself, leaving out
                // Id and SiteDefinitionId, so the site key is never rewritten. Null values are
                // included, which is how a disconnect clears columns; for example, after a GA
                // disconnect GaEmail is written as null.
                var columns = typeof(SiteMapping).GetProperties()
                    .Where(x => x.Name is not nameof(SiteMapping.Id) and not nameof(SiteMapping.SiteDefinitionId) && x.CanWrite && x.DeclaringType == typeof(SiteMapping))
                    .ToDictionary(x => x.Name, x => x.GetValue(mapping));
                await repository.UpdateByIdAsync(mapping.Id, columns, cancellationToken);
            }

            // ListModelsAsync reads through the loader, so without this the response below would
            // still show the old mapping.
            loader.RemoveCache();
            // Called after every save here, whichever service changed.
            cacheKeyHelper.ClearDashboardCache(mapping.Id);
            return new T { IsSuccess = true, Data = await ListModelsAsync() };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger.Error(exception.Message, exception);
            // Any failure in this block, including building the list after a successful write,
            // returns this message, for disconnects as well.
            return Failure<T>(() => LocalizationResources.SeoManager.FailToAddSiteMapping);
        }
    }

    /// <summary>
    /// Builds one model per CMS application, in the order the repository returns them. An
    /// application with no mapping gets a null Id and null service fields. A mapping whose
    /// SiteDefinitionId matches no application is left out.
    /// </summary>
    private async Task<List<SiteMappingModel>> ListModelsAsync()
    {
        var mappings = await loader.ListAsync();
        var applications = await applicationRepository.ListAsync();
        return applications.Select(application =>
        {
            var mapping = mappings.FirstOrDefault(x => x.SiteDefinitionId == application.Id);
            return new SiteMappingModel
            {
                Id = mapping?.Id,
                SiteDefinitionId = application.Id,
                SiteName = application.DisplayName ?? string.Empty,
                SiteUrl = application.Url?.ToString() ?? string.Empty,
                GscCmsUserId = mapping?.GscCmsUserId,
                GscUrl = mapping?.GscUrl,
                GscEmail = mapping?.GscEmail,
                GaCmsUserId = mapping?.GaCmsUserId,
                GaEmail = mapping?.GaEmail,
                GaUrl = mapping?.GaUrl,
                GaAccountId = mapping?.GaAccountId,
                GaAccountDisplayName = mapping?.GaAccountDisplayName,
                GaPropertyDisplayName = mapping?.GaPropertyDisplayName,
                GaPropertyId = mapping?.GaPropertyId,
                GaDataStreamId = mapping?.GaDataStreamId,
                GaDataStreamDisplayName = mapping?.GaDataStreamDisplayName,
                GaCountryId = mapping?.GaCountryId,
                GaCountry = mapping?.GaCountry,
                GoogleAdsCmsUserId = mapping?.GoogleAdsCmsUserId,
                GoogleAdsEmail = mapping?.GoogleAdsEmail,
                GoogleAdsCustomerId = mapping?.GoogleAdsCustomerId,
                GoogleAdsCustomerName = mapping?.GoogleAdsCustomerName,
                GoogleAdsCustomerIsManager = mapping?.GoogleAdsCustomerIsManager,
                GoogleAdsLoginCustomerId = mapping?.GoogleAdsLoginCustomerId,
                GoogleAdsLoginCustomerName = mapping?.GoogleAdsLoginCustomerName,
                GoogleAdsCurrencyCode = mapping?.GoogleAdsCurrencyCode
            };
        }).ToList();
    }

    /// <summary>
    /// The user id is kept only with OAuth, where it names whose connection the service uses.
    /// </summary>
    private string? CurrentUserId() => options.GoogleServices.UseOAuth ? PrincipalHelpers.GetUserId() : null;

    private string Translate(System.Linq.Expressions.Expression<Func<string>> message) => localizationService.Translate(message);

    /// <summary>
    /// Data is left at its default; only the flag and the translated message are set.
    /// </summary>
    private T Failure<T>(System.Linq.Expressions.Expression<Func<string>> message) where T : Models.Responses.ListResponse<SiteMappingModel>, new()
        => new() { IsSuccess = false, Message = Translate(message) };
}

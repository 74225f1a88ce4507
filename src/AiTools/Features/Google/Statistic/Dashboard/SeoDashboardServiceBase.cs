/*
 * Holds the steps the dashboard services share: license gating, loading a site mapping and
 * checking its analytics settings, translation, and turning a period length into reporting date
 * ranges. Date ranges are computed in the analytics property's own time zone, which is fetched
 * from the admin service on every call. A derived service therefore loads the mapping first and
 * passes it to GetGa4DateRangesFromPeriodLengthAsync. Static helpers build named API date ranges,
 * merge property quotas from several data results and compute percentage shares.
 */
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

internal abstract class SeoDashboardServiceBase
{
    private readonly ISiteMappingLoader _siteMappingLoader;
    private readonly ILocalizationService _localizationService;
    private readonly IGoogleAnalyticsAdminService _googleAnalyticsAdminService;
    private readonly LicenseValidator _licenseValidator;
    private readonly DorvatixOptions _options;

    protected SeoDashboardServiceBase(ISiteMappingLoader siteMappingLoader,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options)
    {
        _siteMappingLoader = siteMappingLoader;
        _localizationService = localizationService;
        _googleAnalyticsAdminService = googleAnalyticsAdminService;
        _licenseValidator = licenseValidator;
        _options = options;
    }

    /// <summary>
    /// Read from options on each access and passed to HasValidGoogleAnalyticsSettings, so the
    /// settings check depends on whether OAuth is configured.
    /// </summary>
    protected bool UseOAuth => _options.GoogleServices.UseOAuth;

    /// <summary>
    /// Virtual, so a derived class can override the license check.
    /// </summary>
    protected virtual Task EnsureTrafficInsightsFeatureAsync() =>
        _licenseValidator.EnsureTrafficInsightsFeatureAsync();

    /// <summary>
    /// Gives a failure with a translated message when the mapping is missing or its analytics
    /// settings fail the check for the current OAuth mode. Callers must test IsFailure and Data
    /// before using the mapping.
    /// </summary>
    internal async Task<Result<SiteMapping>> GetSiteMappingAsync(Guid siteMappingId)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(siteMappingId);

        if (siteMapping == null)
            return Result<SiteMapping>.Failure(Translate(() => LocalizationResources.SeoManager.SiteMappingNotFound));

        if (!siteMapping.HasValidGoogleAnalyticsSettings(UseOAuth))
        {
            return Result<SiteMapping>.Failure(
                Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.NotAuthorizedMessage));
        }

        return Result<SiteMapping>.Success(siteMapping);
    }

    protected string Translate(Expression<Func<string>> memberSelector) =>
        _localizationService.Translate(memberSelector);

    /// <summary>
    /// Returns the previous and current ranges that the helper derives from the period, the property time
    /// zone and the current UTC instant. Each call costs one admin-service lookup for the time
    /// zone.
    /// </summary>
    protected async Task<(DateRange PreviousPeriod, DateRange CurrentPeriod)> GetGa4DateRangesFromPeriodLengthAsync(
        PeriodLength period,
        SiteMapping siteMapping,
        CancellationToken cancellationToken)
    {
        var reportingTimeZone = await GetGa4ReportingTimeZoneAsync(siteMapping, cancellationToken);

        return Ga4ReportingDateRangeHelper.GetDateRangesFromPeriodLength(period, reportingTimeZone, DateTimeOffset.UtcNow);
    }

    protected async Task<TimeZoneInfo> GetGa4ReportingTimeZoneAsync(SiteMapping siteMapping, CancellationToken cancellationToken)
    {
        var timeZoneId = await _googleAnalyticsAdminService.GetMappedPropertyTimeZoneAsync(
            siteMapping.GaCmsUserId,
            siteMapping.GaEmail,
            siteMapping.GaPropertyId,
            cancellationToken);

        // A time zone id that the helper cannot resolve surfaces as InvalidOperationException. It
        // is rethrown as AiAssistantException with a translated message and the original exception
        // as inner exception.
        try
        {
            return Ga4ReportingDateRangeHelper.ResolveReportingTimeZone(timeZoneId);
        }
        catch (InvalidOperationException ex)
        {
            throw new AiAssistantException(Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.ReportingTimeZoneUnavailable), ex);
        }
    }

    internal static global::Google.Analytics.Data.V1Beta.DateRange CreateNamedDateRange(DateTime startDate, DateTime endDate, string name)
    {
        var dateRange = DateTimeHelper.CreateDateRange(startDate, endDate);
        // A named range lets rows of a multi-range report be told apart by the dateRange
        // dimension.
        dateRange.Name = name;
        return dateRange;
    }

    /// <summary>
    /// A null result contributes a null quota; how nulls and several quotas combine is decided by
    /// GoogleAnalyticsPropertyQuotaMerger.
    /// </summary>
    internal static GoogleAnalyticsPropertyQuotaModel? MergePropertyQuotas(params GoogleAnalyticsDataApiResults?[] results) =>
        GoogleAnalyticsPropertyQuotaMerger.Merge(results.Select(result => result?.PropertyQuota).ToArray());

    /// <summary>
    /// Same rounding as the service's own percentage helper, but it multiplies before dividing. For
    /// example, 2 of 3 gives 66.67, and a zero total gives 0.
    /// </summary>
    protected static decimal CalculateTopSourcePercentage(int sessions, int totalSessions) =>
        totalSessions == 0 ? 0 : decimal.Round(sessions * 100m / totalSessions, 2, MidpointRounding.AwayFromZero);
}

/*
 * Adds the add-on's registrations to the AiAssistantBuilder's service collection in separate
 * steps: the protected shell module entry, the SQL executor and migration manager, the list of
 * schema migrators, the application services for issue scanning, text generation, FAQs, Google
 * data and dashboards, the repositories, the HTTP client factory and the exception filter. Nothing
 * is resolved here, so no step depends on another having run first. Most services are scoped, so
 * one instance serves a whole request scope. The few singletons live for the application's
 * lifetime.
 */
using EPiServer.Data;
using EPiServer.Shell.Modules;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V1;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V2;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V3;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V4;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V5;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V6;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V7;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V8;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V9;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V10;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V11;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V12;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;
using Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypes;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Dashboard;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Analytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Configuration;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard.Realtime;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Index;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Keyword;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Page;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Instructions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;
using Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Languages;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ProductUpdates;
using Dorvatix.CMS.AiAssistant.AiTools.Features.PropertySettings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.MediaLoaders;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;
using Dorvatix.CMS.AiAssistant.AiTools.Features.TextGenerators;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Services;
using EPiServer.Shell.Modules.Internal;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools;

/// <summary>
/// The class is public but its methods are internal, so only code in the same assembly can call
/// these builder steps. Each one writes to builder.Services and returns nothing.
/// </summary>
public static class AiToolsBuilderExtensions
{
    /// <summary>
    /// Makes the add-on known to the CMS shell as a protected module so its editor UI and routes
    /// are served.
    /// </summary>
    internal static void AddAiToolsModule(this AiAssistantBuilder builder)
    {
        // The delegate runs when ProtectedModuleOptions is first built, after the host's own
        // configuration is in place, not at the moment this method is called.
        builder.Services.Configure<ProtectedModuleOptions>(options =>
        {
            // Matches the name without regard to case, so an entry the host already added as, for
            // example, "dorvatix.cms.aiassistant" stops a second entry from being added.
            if (!options.Items.Any(i => i.Name.Equals("Dorvatix.CMS.AiAssistant", StringComparison.OrdinalIgnoreCase)))
            {
                // Only the name is set, so every other ModuleDetails setting keeps its default.
                options.Items.Add(new ModuleDetails { Name = "Dorvatix.CMS.AiAssistant" });
            }
        });
    }

    /// <summary>
    /// Both are scoped, so services that take them within one scope share the same executor and
    /// migration manager instances.
    /// </summary>
    internal static void AddSqlDb(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<IDbExecutor, SqlDbExecutor>();
        builder.Services.AddScoped<IDbMigrationManager, SqlDbMigrationManager>();
    }

    /// <summary>
    /// Registers each schema step as another IDbMigrator. Resolving IEnumerable&lt;IDbMigrator&gt;
    /// returns all twelve in the order listed, from InitialCreateDbMigrator to
    /// AddAssessmentScannerDbMigrator. Resolving a single IDbMigrator returns only the last one.
    /// </summary>
    internal static void AddDbMigrations(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<IDbMigrator, InitialCreateDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddMetadataSupportDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddCommerceSupportDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddSettingsDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddAdditionalContextDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddTargetContentIdDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddSeoDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddGscGaDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, UpdateIndexGscGaDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, SupportGoogleAdsDbMigrator>();
        builder.Services.AddScoped<IDbMigrator, AddTargetKeywordPriorityDbMigrator>();
        // Append a new migrator after this line to keep the listed order running from the oldest
        // step to the newest.
        builder.Services.AddScoped<IDbMigrator, AddAssessmentScannerDbMigrator>();
    }

    /// <summary>
    /// Registers the application services. Where one interface has several implementations,
    /// resolving IEnumerable of it yields them in the order listed, and a single resolution gets
    /// the last one.
    /// </summary>
    internal static void AddAiToolsServices(this AiAssistantBuilder builder)
    {
        // A local copy of the collection, so the long chains below can start from it instead of
        // from builder.Services.
        IServiceCollection services = builder.Services;

        // A singleton is created once for the whole application. It must not take any scoped
        // service from this method in its constructor, or that scoped instance would be held for
        // the application's lifetime.
        services.AddSingleton<IPropertyDefinitionFilter, PropertyDefinitionFilter>();

        // Classes registered without an interface, such as TextGenerator, OptimizelyUrlHelper and
        // IssueScanner, can only be injected by their concrete type. UnifiedApplicationResolver is
        // registered as a class, and the interface is mapped through a factory back to that
        // registration. Within one scope, both the class and the interface therefore resolve to
        // the same object. A plain AddScoped<IUnifiedApplicationResolver,
        // UnifiedApplicationResolver>() would create a second instance per scope.
        // IssueScannerService and IIssueScannerService below use the same pattern.
        services.AddScoped<ILocalizationService, LocalizationService>()
            .AddScoped<IAiToolsAiRequestModelBuilder, AiToolsAiRequestModelBuilder>()
            .AddScoped<IDomainRedirectResolver, DomainRedirectResolver>()
            .AddScoped<TextGenerator>()
            .AddScoped<LanguageNameResolver>()
            .AddScoped<OptimizelyUrlHelper>()
            .AddScoped<UnifiedApplicationResolver>()
            .AddScoped<IUnifiedApplicationResolver>(serviceProvider => serviceProvider.GetRequiredService<UnifiedApplicationResolver>())
            .AddScoped<ITextPropertyUpdater, TextPropertyUpdater>()
            .AddScoped<IPropertyUpdater, PropertyUpdater>()
            .AddScoped<IPropertyLoader, PropertyLoader>()
            .AddScoped<IMediaLoader, MediaLoader>()

            .AddScoped<IssueScannerService>()
            .AddScoped<IIssueScannerService>(sp => sp.GetRequiredService<IssueScannerService>())
            .AddScoped<IssueScanningJobRunner>()
            .AddScoped<IIssueValidatorService, IssueValidatorService>()
            .AddScoped<IAltTextIssueValidator, AltTextIssueValidator>()
            .AddScoped<IIssueValidator, AltTextIssueValidator>()
            .AddScoped<IMetaTitleIssueValidator, MetaTitleIssueValidator>()
            .AddScoped<IIssueValidator, MetaTitleIssueValidator>()
            .AddScoped<IMetaDescriptionIssueValidator, MetaDescriptionIssueValidator>()
            .AddScoped<IIssueValidator, MetaDescriptionIssueValidator>()
            .AddScoped<IFaqIssueValidator, FaqIssueValidator>()
            .AddScoped<IIssueValidator, FaqIssueValidator>()
            .AddScoped<DelegatingExternalPropertyIssueAnalyzer>()
            .AddScoped<IPropertyIssueAnalyzerResolver, PropertyIssueAnalyzerResolver>()
            .AddScoped<IPropertyIssueAnalyzer, MetaTitlePropertyIssueAnalyzer>()
            .AddScoped<IPropertyIssueAnalyzer, MetaDescriptionPropertyIssueAnalyzer>()
            .AddScoped<IPropertyIssueAnalyzer, FaqsPropertyIssueAnalyzer>()
            .AddScoped<IMetaDescriptionPropertyIssueAnalyzer, MetaDescriptionPropertyIssueAnalyzer>()
            .AddScoped<IMetaTitlePropertyIssueAnalyzer, MetaTitlePropertyIssueAnalyzer>()
            .AddScoped<IAltTextPropertyIssueAnalyzer, AltTextPropertyIssueAnalyzer>()
            .AddScoped<ExternalContentLister>()
            .AddScoped<ContentOfContentTypeLister>()
            .AddScoped<IIssueAnalyzer, IssueAnalyzerSlim>()
            .AddScoped<IContentModelUsageRepository, ContentModelUsageRepositorySlim>()
            .AddScoped<LocalBlockDetector>()
            .AddScoped<IContentUsageRepositorySlim, ContentUsageRepositorySlim>()
            .AddScoped<IContentIssuePropertyLoader, ContentIssuePropertyLoader>()
            .AddScoped<IIssueScanLock, SqlIssueScanLock>()
            .AddScoped<IssueScanner>()
            .AddScoped<SiteProfileSynchronizer>()
            .AddScoped<IssueSynchronizer>()

            .AddScoped<ILanguageService, LanguageService>()
            .AddScoped<ISiteDefinitionService, SiteDefinitionService>()
            .AddScoped<IContentTypeService, ContentTypeService>()
            .AddScoped<IContentTypePropertyService, ContentTypePropertyService>()
            .AddScoped<IPropertySettingService, PropertySettingService>()
            .AddScoped<ITextGeneratorService, TextGeneratorService>()
            .AddScoped<IBulkTextGenerator, BulkTextGenerator>()
            .AddScoped<ISiteProfileService, SiteProfileService>()

            .AddScoped<IIssuePageService, IssuePageService>()
            .AddScoped<IContentIssueService, ContentIssueService>()
            .AddScoped<ContentPublisherMediator>()
            .AddScoped<IContentIssuePublisher, CmsContentIssuePublisher>()
            .AddScoped<IContentIssuePublisher, CommerceContentIssuePublisher>()
            .AddScoped<IContentIssueMapper, ContentIssueMapper>()
            .AddScoped<IContentIssueContentLoader, ContentIssueContentLoader>()

            .AddScoped<IProductUpdateService, ProductUpdateService>()
            .AddScoped<IDashboardService, DashboardService>()
            .AddScoped<ExternalMetadataServiceResolver>()

            .AddScoped<IFaqGadgetService, FaqGadgetService>()
            .AddScoped<IFaqService, FaqService>();

        // Registrations for the Google Ads REST client come from this extension. The token
        // provider, client factory and service after it are scoped, so they are created once per
        // scope.
        services.AddGoogleAdsRest();
        services.AddScoped<IGoogleAdsDeveloperTokenProvider, GoogleAdsDeveloperTokenProvider>();
        services.AddScoped<IGoogleAdsClientFactory, GoogleAdsClientFactory>();
        services.AddScoped<IGoogleAdsService, GoogleAdsService>();

        // Google Analytics, Search Console, site mapping and dashboard services.
        // GoogleServiceAccountLoader is the only singleton here, so it outlives every scope and
        // must not take the scoped services around it in its constructor.
        services.AddScoped<IGoogleAnalyticsDataServiceFactory, GoogleAnalyticsDataServiceFactory>()
            .AddScoped<IGoogleAnalyticsAdminServiceFactory, GoogleAnalyticsAdminServiceFactory>()
            .AddScoped<IGoogleSearchConsoleServiceFactory, GoogleSearchConsoleServiceFactory>()
            .AddSingleton<IGoogleServiceAccountLoader, GoogleServiceAccountLoader>()
            .AddScoped<ISiteMappingLoader, SiteMappingLoader>()
            .AddScoped<ISiteMappingFilterService, SiteMappingFilterService>()
            .AddScoped<ISiteMappingService, SiteMappingService>()
            .AddScoped<GoogleAnalyticsDataCacheKeyHelper>()
            .AddScoped<IGoogleAnalyticsDataService, GoogleAnalyticsDataService>()
            .AddScoped<IGoogleAnalyticsAdminService, GoogleAnalyticsAdminService>()
            .AddScoped<IGoogleSearchAnalyticService, GoogleSearchAnalyticService>()
            .AddScoped<IGoogleSiteService, GoogleSiteService>()
            .AddScoped<IGoogleConnectionLoader, GoogleConnectionLoader>()
            .AddScoped<IGoogleConnectionService, GoogleConnectionService>()
            .AddScoped<IGoogleOAuth2ConfigurationService, GoogleOAuth2ConfigurationService>()
            .AddScoped<IPageFilterService, PageFilterService>()
            .AddScoped<GoogleDataJobRunner>()
            .AddScoped<IGoogleAnalyticsDataSynchronizer, PerDayGoogleAnalyticsDataSynchronizer>()
            .AddScoped<IGoogleAnalyticsDataSynchronizer, PeriodicGoogleAnalyticsDataSynchronizer>()
            .AddScoped<IGoogleSearchConsoleDataSynchronizer, PerDayGoogleSearchAnalyticSynchronizer>()
            .AddScoped<IGoogleSearchConsoleDataSynchronizer, PeriodicGoogleSearchAnalyticSynchronizer>()
            .AddScoped<IGoogleAnalyticsDataSiteService, GoogleAnalyticsDataSiteService>()
            .AddScoped<IGoogleSearchAnalyticSiteService, GoogleSearchAnalyticSiteService>()
            .AddScoped<IGoogleIndexService, GoogleIndexService>()
            .AddScoped<IDemographicDashboardService, DemographicDashboardService>()
            .AddScoped<ITechnologyDashboardService, TechnologyDashboardService>()
            .AddScoped<IGeographicDashboardService, GeographicDashboardService>()
            .AddScoped<IRetentionDashboardService, RetentionDashboardService>()
            .AddScoped<ITrafficAcquisitionDashboardService, TrafficAcquisitionDashboardService>()
            .AddScoped<ILandingPageDashboardService, LandingPageDashboardService>()
            .AddScoped<IEventDashboardService, EventDashboardService>()
            .AddScoped<ICampaignDashboardService, CampaignDashboardService>()
            .AddScoped<IAiTrafficDashboardService, AiTrafficDashboardService>()
            .AddScoped<ISocialDashboardService, SocialDashboardService>()
            .AddScoped<ISeoDashboardService, SeoDashboardService>()
            .AddScoped<IRealtimeDashboardService, RealtimeDashboardService>()
            .AddScoped<ISeoDashboardKeywordService, SeoDashboardKeywordService>()
            .AddScoped<ISeoDashboardPageService, SeoDashboardPageService>()
            .AddScoped<IPageStatisticService, PageStatisticService>()
            .AddScoped<IKeywordStatisticService, KeywordStatisticService>()
            .AddScoped<IPageGa4InsightsService, PageGa4InsightsService>();

        // A single LicenseValidator instance is shared by every request. It can only be injected
        // by its class, since no interface is registered.
        services.AddSingleton<LicenseValidator>();

        // Services for AI instructions and additional context. The repository is registered here,
        // not in AddRepositories, so it exists only when this method runs.
        services.AddScoped<IAiInstructionService, AiInstructionService>()
            .AddScoped<IAdditionalContextRepository, AdditionalContextRepository>()
            .AddScoped<IAdditionalContextLoader, AdditionalContextLoader>()
            .AddScoped<IAdditionalContextService, AdditionalContextService>()
            .AddScoped<IAnalyzerApiClient, AnalyzerApiClient>();

        // Runs after every registration above. For any service type it also registers, its
        // implementation is the one a single resolution returns, and its entries come after these
        // in an IEnumerable.
        builder.AddAiToolsAssessments();
    }

    /// <summary>
    /// Each data-store interface maps to one repository. All are scoped, like the SQL executor, so
    /// a singleton must not take any of them directly.
    /// </summary>
    internal static void AddRepositories(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<IUnifiedApplicationRepository, UnifiedApplicationRepository>()
            .AddScoped<IGoogleConnectionRepository, GoogleConnectionRepository>()
            .AddScoped<ISyncCheckpointRepository, SyncCheckpointRepository>()
            .AddScoped<IPeriodicGaPageViewsRepository, PeriodicGaPageViewsRepository>()
            .AddScoped<IGscPageKeywordPeriodicRepository, GscPageKeywordPeriodicRepository>()
            .AddScoped<IGaPageViewsRepository, GaPageViewsRepository>()
            .AddScoped<IGscPageKeywordRepository, GscPageKeywordRepository>()
            .AddScoped<IGscKeywordRepository, GscKeywordRepository>()
            .AddScoped<IGscPageRepository, GscPageRepository>()
            .AddScoped<ISiteMappingRepository, SiteMappingRepository>()
            .AddScoped<IGeneratedKeywordRepository, GeneratedKeywordRepository>()
            .AddScoped<ITargetKeywordVersionRepository, TargetKeywordVersionRepository>()
            .AddScoped<ITargetKeywordRepository, TargetKeywordRepository>()
            .AddScoped<IAuditPageVersionRepository, AuditPageVersionRepository>()
            .AddScoped<IAuditPageRepository, AuditPageRepository>()
            .AddScoped<ISettingRepository, SettingRepository>()
            .AddScoped<ITextGenerationLogRepository, TextGenerationLogRepository>()
            .AddScoped<IIssuePageContentIssueRepository, IssuePageContentIssueRepository>()
            .AddScoped<IIssuePageRepository, IssuePageRepository>()
            .AddScoped<IContentIssueRepository, ContentIssueRepository>()
            .AddScoped<ISiteProfileRepository, SiteProfileRepository>()
            .AddScoped<IPropertySettingRepository, PropertySettingRepository>()
            .AddScoped<IAssessmentCheckResultRepository, AssessmentCheckResultRepository>()
            .AddScoped<IIssuePageAssessmentRepository, IssuePageAssessmentRepository>();
    }

    internal static void AddHttpClientFactory(this AiAssistantBuilder builder)
    {
        // Registers IHttpClientFactory. The framework adds its core services only when they are
        // missing, so a host that also calls AddHttpClient does not get duplicate registrations.
        builder.Services.AddHttpClient();
    }

    /// <summary>
    /// Registers the exception-handling attribute as a service, so the framework can create it
    /// through dependency injection with its constructor dependencies.
    /// </summary>
    internal static void AddFilters(this AiAssistantBuilder builder)
    {
        // Scoped, so when the attribute is resolved from a request's service provider, each
        // request gets its own instance.
        builder.Services.AddScoped<HandleExceptionAttribute>();
    }
}

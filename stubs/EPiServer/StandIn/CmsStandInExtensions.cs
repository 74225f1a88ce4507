// Part of the CMS stand-in (EPiServer.* is not served here): registers the stand-in's services and starts it.
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.Data.Dynamic;
using EPiServer.Data.Providers.Internal;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Cache;
using EPiServer.Framework.Localization;
using EPiServer.Framework.TypeScanner;
using EPiServer.Logging;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace EPiServer.StandIn;

public static class CmsStandInExtensions
{
    /// <summary>
    /// The CMS's services: content (in memory, from the content file), content types, languages,
    /// sites, access rights, the signed-in user, cache, localization, logging, the database
    /// connection and the configurable modules' services.
    /// </summary>
    public static IServiceCollection AddCmsStandIn(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection(CmsStandInOptions.SectionName);
        services.Configure<CmsStandInOptions>(section);
        if (Enum.TryParse<Level>(section["LogLevel"], true, out var level)) LogManager.MinimumLevel = level;

        services.AddHttpContextAccessor();
        services.TryAddSingleton<ITypeScannerLookup, TypeScannerLookup>();
        services.TryAddSingleton<ContentTypeRegistry>();
        services.TryAddSingleton<IContentTypeRepository>(sp => sp.GetRequiredService<ContentTypeRegistry>());
        services.TryAddSingleton<IPropertyDefinitionRepository>(sp => sp.GetRequiredService<ContentTypeRegistry>());
        services.TryAddSingleton<ContentStore>();
        services.TryAddSingleton<IContentRepository>(sp => sp.GetRequiredService<ContentStore>());
        services.TryAddSingleton<IContentLoader>(sp => sp.GetRequiredService<ContentStore>());
        services.TryAddSingleton<IContentVersionRepository>(sp => sp.GetRequiredService<ContentStore>());
        services.TryAddSingleton<IContentCacheVersion>(sp => sp.GetRequiredService<ContentStore>());
        services.TryAddSingleton<IContentModelUsage>(sp => sp.GetRequiredService<ContentStore>());
        services.TryAddSingleton<ContentFileLoader>();
        services.TryAddSingleton<ILanguageBranchRepository, LanguageBranchRepository>();
        services.TryAddSingleton<DefaultContentProvider>();
        services.TryAddSingleton<IContentProviderManager, ContentProviderManager>();
        services.TryAddSingleton<DefaultContentProviderDatabase>();
        services.TryAddSingleton<IPublishedStateAssessor, PublishedStateAssessor>();
        services.TryAddSingleton<IContentAccessEvaluator, ContentAccessEvaluator>();
        services.TryAddSingleton<IPrincipalAccessor, HttpPrincipalAccessor>();
        services.TryAddSingleton<ContentAssetHelper>();
        services.TryAddSingleton<IObjectInstanceCache, ObjectInstanceCache>();
        services.TryAddSingleton<LocalizationService, DefaultLocalizationService>();
        services.TryAddSingleton<IDatabaseConnectionResolver, DatabaseConnectionResolver>();
        services.TryAddSingleton(_ => DynamicDataStoreFactory.Instance);
        services.TryAddSingleton<ISiteDefinitionRepository, SiteDefinitionRepository>();
        services.TryAddSingleton(sp => sp.GetRequiredService<ContentStore>().SystemDefinition);
        services.TryAddSingleton<ServiceAccessor<SystemDefinition>>(sp => () => sp.GetRequiredService<SystemDefinition>());
        services.TryAddTransient<ILogger>(_ => LogManager.GetLogger("EPiServer"));

        services.AddAuthentication(StandInAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, StandInAuthenticationHandler>(StandInAuthenticationHandler.SchemeName, null);
        services.AddAuthorization();

        var modules = new InitializationModules(AppAssemblies.Types);
        services.AddSingleton(modules);
        modules.ConfigureContainer(services);
        return services;
    }

    /// <summary>
    /// Starts the CMS: sets the service locator, loads the content file (EPiServer:StandIn:ContentFile),
    /// signs requests in and runs the initialization modules. Call it before mapping endpoints.
    /// </summary>
    public static WebApplication UseCmsStandIn(this WebApplication app)
    {
        ServiceLocator.SetServiceProvider(app.Services);

        var options = app.Services.GetRequiredService<IOptions<CmsStandInOptions>>().Value;
        var path = Path.Combine(app.Environment.ContentRootPath, options.ContentFile);
        // A missing file only logs a warning, and the store then holds no content; the CMS loads
        // its content from its database instead of from a file.
        if (File.Exists(path)) app.Services.GetRequiredService<ContentFileLoader>().Load(path);
        else LogManager.GetLogger(typeof(CmsStandInExtensions)).Log(Level.Warning, $"The content file {path} is missing; the CMS starts without content.");

        app.UseAuthentication();
        app.UseAuthorization();

        var modules = app.Services.GetRequiredService<InitializationModules>();
        modules.Initialize(app.Services);
        app.Lifetime.ApplicationStopping.Register(() => modules.Uninitialize(app.Services));
        return app;
    }
}

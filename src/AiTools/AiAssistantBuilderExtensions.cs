/*
 * Registers the add-on's pieces on AiAssistantBuilder.Services: the CMS shell module entry, the
 * SQL executor and migration manager, the initial migrator, the feature services, the
 * repositories, the HTTP client factory and an exception filter. Each method only adds
 * registrations, so their relative order does not matter, but every one a feature needs must run
 * before the container is built. Almost everything is scoped, so services resolved within one
 * request scope share one instance of each dependency.
 */
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Migrations.V1;
using EPiServer.Shell.Modules;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools;

public static class AiAssistantBuilderExtensions
{
    /// <summary>
    /// Adds a ProtectedModuleOptions entry so the CMS shell knows the module by the name
    /// Dorvatix.CMS.AiAssistant.
    /// </summary>
    internal static void AddAiToolsModule(this AiAssistantBuilder builder)
    {
        builder.Services.Configure<ProtectedModuleOptions>(options =>
        {
            // The name check is case-insensitive and guards against duplicates: if this method
            // runs twice, both configure delegates execute, but only the first adds an entry.
            if(options.Items.Any(i => i.Name.Equals("Dorvatix.CMS.AiAssistant", StringComparison.OrdinalIgnoreCase)) != true)
            {
                options.Items.Add(new ModuleDetails
                {
                    Name = "Dorvatix.CMS.AiAssistant"
                });
            }
        });
    }

    /// <summary>
    /// Both are scoped, so each scope gets its own executor and migration manager.
    /// </summary>
    internal static void AddSqlDb(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<IDbExecutor, SqlDbExecutor>();
        builder.Services.AddScoped<IDbMigrationManager, SqlDbMigrationManager>();
    }

    /// <summary>
    /// Supplies InitialCreateDbMigrator as the IDbMigrator implementation; AddSqlDb registers the
    /// executor and manager separately.
    /// </summary>
    internal static void AddDbMigrations(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<IDbMigrator, InitialCreateDbMigrator>();
    }

    /// <summary>
    /// Interfaces are mapped to their implementations, and a few types are registered as concrete
    /// classes, so consumers must depend on those classes directly.
    /// </summary>
    internal static void AddAiToolsServices(this AiAssistantBuilder builder)
    {
        // Unlike everything else here, this filter is a singleton, so it must not depend on any of
        // the scoped services registered in this class.
        builder.Services.AddSingleton<Features.Shared.IPropertyDefinitionFilter, Features.Shared.PropertyDefinitionFilter>();
        builder.Services.AddScoped<Features.AiIntegration.ISuggestTextRequestBuilder, Features.AiIntegration.SuggestTextRequestBuilder>();
        // Registered only as its concrete class, so it is resolved by that type and not by any
        // interface or base type.
        builder.Services.AddScoped<Features.AiIntegration.AiToolsTextSuggestionService>();
        builder.Services.AddScoped<Features.Shared.TextGenerators.TextGenerator>();
        builder.Services.AddScoped<Features.Shared.UrlHelpers.UrlHelper>();
        builder.Services.AddScoped<Features.Shared.LanguageNameResolver>();
        builder.Services.AddScoped<Features.Shared.Properties.IAltTextPropertyUpdater, Features.Shared.Properties.AltTextPropertyUpdater>();
        builder.Services.AddScoped<Features.Shared.Properties.IPropertyUpdater, Features.Shared.Properties.PropertyUpdater>();
        builder.Services.AddScoped<Features.Shared.Properties.IPropertyLoader, Features.Shared.Properties.PropertyLoader>();
        builder.Services.AddScoped<Features.Shared.MediaLoaders.IMediaLoader, Features.Shared.MediaLoaders.MediaLoader>();
        builder.Services.AddScoped<Features.IssueScanners.IIssueScannerService, Features.IssueScanners.IssueScannerService>();
        builder.Services.AddScoped<Features.Shared.Properties.IAltTextIssueAnalyzer, Features.Shared.Properties.AltTextIssueAnalyzer>();
        builder.Services.AddScoped<Features.IssueScanners.IIssueAnalyzer, Features.IssueScanners.IssueAnalyzer>();
        builder.Services.AddScoped<Features.Shared.Properties.IContentIssuePropertyLoader, Features.Shared.Properties.ContentIssuePropertyLoader>();
        // The scanner and both synchronizers are concrete scoped registrations; within one scope
        // they share the same repository instances.
        builder.Services.AddScoped<Features.IssueScanners.IssueScanner>();
        builder.Services.AddScoped<Features.IssueScanners.SiteProfileSynchronizer>();
        builder.Services.AddScoped<Features.IssueScanners.ContentIssueSynchronizer>();
        builder.Services.AddScoped<Features.Languages.ILanguageService, Features.Languages.LanguageService>();
        builder.Services.AddScoped<Features.SiteDefinitions.ISiteDefinitionService, Features.SiteDefinitions.SiteDefinitionService>();
        builder.Services.AddScoped<Features.ContentTypes.IContentTypeService, Features.ContentTypes.ContentTypeService>();
        builder.Services.AddScoped<Features.ContentTypeProperties.IContentTypePropertyService, Features.ContentTypeProperties.ContentTypePropertyService>();
        builder.Services.AddScoped<Features.PropertySettings.IPropertySettingService, Features.PropertySettings.PropertySettingService>();
        builder.Services.AddScoped<Features.TextGenerators.ITextGeneratorService, Features.TextGenerators.TextGeneratorService>();
        builder.Services.AddScoped<Features.SiteProfiles.ISiteProfileService, Features.SiteProfiles.SiteProfileService>();
        builder.Services.AddScoped<Features.ContentIssues.IContentIssueService, Features.ContentIssues.ContentIssueService>();
        builder.Services.AddScoped<Features.ContentIssues.IContentIssueContentLoader, Features.ContentIssues.ContentIssueContentLoader>();
    }
    
    /// <summary>
    /// Repositories are scoped, matching the scoped IDbExecutor they are resolved alongside.
    /// </summary>
    internal static void AddRepositories(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<Data.Repositories.IContentIssueRepository, Data.Repositories.ContentIssueRepository>();
        builder.Services.AddScoped<Data.Repositories.IPropertySettingRepository, Data.Repositories.PropertySettingRepository>();
        builder.Services.AddScoped<Data.Repositories.ISiteProfileRepository, Data.Repositories.SiteProfileRepository>();
        builder.Services.AddScoped<Data.Repositories.ITextGenerationLogRepository, Data.Repositories.TextGenerationLogRepository>();
    }

    /// <summary>
    /// Registers IHttpClientFactory, which UnifiedHttpClientFactory looks up from the service
    /// locator.
    /// </summary>
    internal static void AddHttpClientFactory(this AiAssistantBuilder builder)
    {
        builder.Services.AddHttpClient();
    }

    /// <summary>
    /// Registers the exception attribute as a scoped service so it can be resolved from the
    /// container with its dependencies.
    /// </summary>
    internal static void AddFilters(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<Dorvatix.CMS.AiAssistant.Attributes.HandleExceptionAttribute>();
    }
}

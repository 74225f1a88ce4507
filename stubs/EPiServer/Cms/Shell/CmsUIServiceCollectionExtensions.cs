// Part of the CMS stand-in (EPiServer.*): registers the edit UI, routing, sites and scheduler parts.
using EPiServer.Applications;
using EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;
using EPiServer.Scheduler;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Navigation;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.Profile.Internal;
using EPiServer.Web;
using EPiServer.Web.Mvc;
using EPiServer.Web.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace EPiServer.Cms.Shell;

public static class CmsUIServiceCollectionExtensions
{
    /// <summary>
    /// URL resolving, sites as applications, templates and rendering, the edit UI's modules, menu,
    /// metadata and editor settings, the user's UI language, and the scheduler (a hosted service
    /// that runs the [ScheduledJob] classes on their interval). Call after AddCmsStandIn.
    /// </summary>
    public static IServiceCollection AddCmsUI(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddOptions<UIOptions>();
        services.AddOptions<ProtectedModuleOptions>();
        services.TryAddSingleton(sp => sp.GetRequiredService<IOptions<UIOptions>>().Value);

        services.TryAddSingleton<SiteDefinitionResolver>();
        services.TryAddSingleton<DefaultUrlResolver>();
        services.TryAddSingleton<UrlResolver>(sp => sp.GetRequiredService<DefaultUrlResolver>());
        services.TryAddSingleton<IUrlResolver>(sp => sp.GetRequiredService<DefaultUrlResolver>());
        services.TryAddSingleton<IApplicationRepository, ApplicationRepository>();
        services.TryAddSingleton<IApplicationResolver, ApplicationResolver>();
        services.TryAddSingleton<ITemplateResolver, ContentTemplateResolver>();
        services.TryAddSingleton<IContentRenderer, PropertyContentRenderer>();

        services.TryAddSingleton<ModuleTable>();
        services.TryAddSingleton<MetadataHandlerRegistry>();
        services.TryAddSingleton<MenuAssembler>();
        services.TryAddSingleton<ICurrentUiCulture, CurrentUiCulture>();
        services.TryAddSingleton<InlineBlockNamePropertiesOptions>();
        services.TryAddSingleton<ListLengthSettingsProvider>();

        services.TryAddSingleton<ScheduledJobRegistry>();
        services.TryAddSingleton<ScheduledJobExecutor>();
        services.AddHostedService<SchedulerService>();
        return services;
    }
}

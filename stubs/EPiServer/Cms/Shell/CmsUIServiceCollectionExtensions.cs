// Part of the CMS stand-in (EPiServer.*): registers the edit UI, routing, sites and scheduler parts.
using EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Navigation;
using EPiServer.Shell.ObjectEditing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EPiServer.Cms.Shell;

public static class CmsUIServiceCollectionExtensions
{
    public static IServiceCollection AddCmsUI(this IServiceCollection services)
    {
        services.AddOptions<EPiServer.Web.UIOptions>();
        services.AddOptions<ProtectedModuleOptions>();
        services.TryAddSingleton(sp => sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<EPiServer.Web.UIOptions>>().Value);
        services.TryAddSingleton<ModuleTable>();
        services.TryAddSingleton<MetadataHandlerRegistry>();
        services.TryAddSingleton<MenuAssembler>();
        services.TryAddSingleton<InlineBlockNamePropertiesOptions>();
        services.TryAddSingleton<ListLengthSettingsProvider>();
        return services;
    }
}

// Part of the CMS stand-in (EPiServer.*): the edit UI's own endpoints (the menu) and its modules' routes.
using EPiServer.Shell.Modules;
using EPiServer.Shell.Navigation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Shell.Web.Mvc;

public static class ShellEndpointRouteBuilderExtensions
{
    /// <summary>
    /// Maps GET /EPiServer/Shell/Menu: the items of every menu provider the signed-in user may see
    /// (those whose AuthorizationPolicy the user meets), ordered by path and sort index; and
    /// {module path}{controller}/{action=Index} for each protected module (e.g.
    /// /EPiServer/{module}/{controller}), as the CMS shell routes its modules' controllers.
    /// </summary>
    public static IEndpointRouteBuilder MapCmsShell(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapGet("/EPiServer/Shell/Menu", async (HttpContext context, MenuAssembler menu, IAuthorizationService authorization) =>
        {
            var visible = new List<object>();
            foreach (var item in menu.GetMenuItems())
            {
                if (!string.IsNullOrEmpty(item.AuthorizationPolicy)
                    && !(await authorization.AuthorizeAsync(context.User, item.AuthorizationPolicy)).Succeeded)
                {
                    continue;
                }

                visible.Add(new { item.Text, item.Path, item.Url, item.SortIndex });
            }

            return Results.Ok(visible);
        }).RequireAuthorization();
        foreach (var module in endpoints.ServiceProvider.GetRequiredService<ModuleTable>().GetModules())
        {
            endpoints.MapControllerRoute(module.Name, module.ResourceBasePath.TrimStart('/') + "{controller}/{action=Index}");
        }

        endpoints.MapMetadataStore();
        return endpoints;
    }
}

// Part of the CMS stand-in (EPiServer.*): the edit UI's metadata store endpoint.
using System.Text.Json;
using EPiServer.Core;
using EPiServer.Shell.ObjectEditing;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Shell.Web.Mvc;

public static class MetadataStoreEndpointRouteBuilderExtensions
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Maps GET /EPiServer/Shell/Stores/metadata/{contentLink}: the editor metadata (client editor
    /// and editor configuration) of each property of the content item, as the edit UI loads it
    /// before showing the item's form.
    /// </summary>
    public static IEndpointRouteBuilder MapMetadataStore(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapGet("/EPiServer/Shell/Stores/metadata/{contentLink}", (string contentLink, HttpContext context, IContentLoader loader) =>
        {
            if (!ContentReference.TryParse(contentLink, out var reference) || !loader.TryGet(reference, out IContent content))
            {
                return Results.NotFound();
            }

            var store = ActivatorUtilities.CreateInstance<MetadataStore>(context.RequestServices);
            return Results.Json(store.GetProperties(content).Select(metadata => new
            {
                metadata.PropertyName,
                ModelType = metadata.ModelType.Name,
                metadata.ClientEditingClass,
                metadata.EditorConfiguration
            }), Json);
        }).RequireAuthorization();
        return endpoints;
    }
}

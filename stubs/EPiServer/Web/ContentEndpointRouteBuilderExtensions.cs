// Part of the CMS stand-in (EPiServer.*): serves the sites' pages and media at their URLs.
#nullable disable
using System.Net;
using System.Text;
using EPiServer.Core;
using EPiServer.Framework.Web;
using EPiServer.Web.Mvc;
using EPiServer.Web.Routing;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;

namespace EPiServer.Web;

public static class ContentEndpointRouteBuilderExtensions
{
    /// <summary>
    /// Every request no other endpoint takes (files included) is routed to content (IUrlResolver.Route): media answer
    /// with their file, pages with an HTML document whose title is the page's MetaTitle (else its
    /// name), with its MetaDescription, and whose body the page's template renders.
    /// </summary>
    public static IEndpointRouteBuilder MapContent(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapFallback("{**path}", async (HttpContext context, IUrlResolver urlResolver, ITemplateResolver templateResolver, IContentRenderer renderer) =>
        {
            var content = urlResolver.Route(new UrlBuilder(context.Request.GetEncodedPathAndQuery()));
            switch (content)
            {
                case MediaData { BinaryData: not null } media:
                    return Results.Stream(media.BinaryData.OpenRead(), media.MimeType);
                case PageData page:
                    var body = new StringWriter();
                    var template = templateResolver.Resolve(page, page.GetType(), TemplateTypeCategories.MvcView, []);
                    var viewContext = new ViewContext { HttpContext = context, Writer = body, ViewData = new ViewDataDictionary(new Microsoft.AspNetCore.Mvc.ModelBinding.EmptyModelMetadataProvider(), new()) };
                    var helper = (IHtmlHelper)context.RequestServices.GetService(typeof(IHtmlHelper));
                    (helper as IViewContextAware)?.Contextualize(viewContext);
                    await renderer.RenderAsync(helper, page, template);
                    var title = page.Property["MetaTitle"]?.Value as string is { Length: > 0 } metaTitle ? metaTitle : page.Name;
                    var description = page.Property["MetaDescription"]?.Value as string ?? string.Empty;
                    var html = new StringBuilder()
                        .Append($"<!DOCTYPE html><html lang=\"{page.Language?.Name}\"><head><meta charset=\"utf-8\">")
                        .Append($"<title>{WebUtility.HtmlEncode(title)}</title>")
                        .Append($"<meta name=\"description\" content=\"{WebUtility.HtmlEncode(description)}\">")
                        .Append($"</head><body>{body}</body></html>");
                    return Results.Content(html.ToString(), "text/html; charset=utf-8");
                default:
                    return Results.NotFound();
            }
        });
        return endpoints;
    }
}

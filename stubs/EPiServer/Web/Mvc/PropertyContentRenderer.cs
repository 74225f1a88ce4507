// Part of the CMS stand-in (EPiServer.*): renders content as HTML from its own properties.
#nullable disable
using System.Net;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace EPiServer.Web.Mvc;

/// <summary>
/// Writes the content's name as a heading, then each property: rich text as it is, other text
/// HTML-encoded in a paragraph, content areas by rendering their items in turn.
/// </summary>
public class PropertyContentRenderer : IContentRenderer
{
    public async Task RenderAsync(IHtmlHelper htmlHelper, IContent content, TemplateModel templateModel)
    {
        var writer = htmlHelper.ViewContext.Writer;
        await writer.WriteAsync(Render(content, 0));
    }

    private static string Render(IContentData content, int depth)
    {
        var html = new System.Text.StringBuilder();
        if (content is IContent { Name: { Length: > 0 } name })
        {
            html.Append("<h2>").Append(WebUtility.HtmlEncode(name)).Append("</h2>");
        }

        foreach (var property in content.Property)
        {
            switch (property.Value)
            {
                case XhtmlString xhtml when !xhtml.IsEmpty:
                    html.Append(xhtml.ToHtmlString());
                    break;
                case string text when text.Length > 0:
                    html.Append("<p>").Append(WebUtility.HtmlEncode(text)).Append("</p>");
                    break;
                case ContentArea area when depth < 5:
                    foreach (var item in area.Items)
                    {
                        IContentData itemContent = (IContentData)item.InlineBlock ?? item.LoadContent();
                        if (itemContent != null)
                        {
                            html.Append("<div>").Append(Render(itemContent, depth + 1)).Append("</div>");
                        }
                    }

                    break;
                case BlockData block when depth < 5:
                    html.Append("<div>").Append(Render(block, depth + 1)).Append("</div>");
                    break;
            }
        }

        return html.ToString();
    }
}

// Part of the CMS stand-in (EPiServer.*): renders a content item through a template.
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace EPiServer.Web.Mvc;

public interface IContentRenderer
{
    Task RenderAsync(IHtmlHelper htmlHelper, IContent content, TemplateModel templateModel);
}

// Part of the CMS stand-in (EPiServer.*): picks the template that renders a content item.
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Web;

namespace EPiServer.Web;

public interface ITemplateResolver
{
    TemplateModel Resolve(IContent content, Type contentType, TemplateTypeCategories categories, IEnumerable<string> tags);
}

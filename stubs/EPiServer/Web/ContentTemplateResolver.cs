// Part of the CMS stand-in (EPiServer.*): the one built-in template the stand-in renders content with.
#nullable disable
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Web;
using EPiServer.Web.Mvc;

namespace EPiServer.Web;

/// <summary>
/// The site has no templates of its own here, so every content type gets the stand-in's property
/// template (<see cref="PropertyContentRenderer"/>), named after the content type.
/// </summary>
public class ContentTemplateResolver : ITemplateResolver
{
    public TemplateModel Resolve(IContent content, Type contentType, TemplateTypeCategories categories, IEnumerable<string> tags)
    {
        if (content == null)
        {
            return null;
        }

        var modelType = contentType ?? content.GetType();
        return new TemplateModel
        {
            Name = modelType.Name + "Partial",
            TemplateType = typeof(PropertyContentRenderer),
            ModelType = modelType,
            Tags = tags?.ToArray() ?? [],
        };
    }
}

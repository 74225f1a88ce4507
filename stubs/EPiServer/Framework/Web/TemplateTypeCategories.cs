// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Framework.Web;

[Flags]
public enum TemplateTypeCategories
{
    None = 0,
    MvcController = 1,
    MvcPartialView = 2,
    MvcPartialComponent = 4,
    MvcPartial = MvcPartialView | MvcPartialComponent
}

// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Web;

[Flags]
public enum TemplateTypeCategories
{
    None = 0,
    MvcView = 2,
    MvcPartialController = 4,
    MvcPartialView = 8,
    MvcPartialComponent = 16,
    MvcPartial = MvcPartialController | MvcPartialView | MvcPartialComponent,
}

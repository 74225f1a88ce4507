// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

public class PageType : ContentType
{
    public PageType() => Base = ContentTypeBase.Page;
}

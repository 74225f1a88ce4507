// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.SpecializedProperties;

/// <summary>An HTML property (the add-on imports this namespace but calls nothing in it).</summary>
public class PropertyXhtmlString
{
}

// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core.Html;

/// <summary>A piece of parsed HTML (the add-on imports this namespace but calls nothing in it).</summary>
public interface IStringFragment
{
}

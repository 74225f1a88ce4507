// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;

namespace EPiServer.Globalization;

/// <summary>The language of the current request (the add-on imports this namespace but calls nothing in it).</summary>
public static class ContentLanguage
{
    public static CultureInfo PreferredCulture => CultureInfo.CurrentUICulture;
}

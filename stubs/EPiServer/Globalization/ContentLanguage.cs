// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Globalization;

/// <summary>The language content is shown in for the current request.</summary>
public static class ContentLanguage
{
    public static System.Globalization.CultureInfo PreferredCulture => System.Globalization.CultureInfo.CurrentUICulture;
}

// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;

namespace EPiServer.Framework.Localization;

/// <summary>Translated UI strings. The stand-in holds no translations: a key answers its last
/// segment (or the given fallback).</summary>
public abstract class LocalizationService
{
    public virtual string GetString(string resourceKey) => GetString(resourceKey, LastSegment(resourceKey));

    public virtual string GetString(string resourceKey, string fallback) => fallback;

    public virtual string GetStringByCulture(string resourceKey, CultureInfo culture) => GetString(resourceKey);

    public virtual string GetStringByCulture(string resourceKey, string fallback, CultureInfo culture) => GetString(resourceKey, fallback);

    public virtual IEnumerable<CultureInfo> AvailableLocalizations => [CultureInfo.GetCultureInfo("en")];

    public static string LastSegment(string resourceKey)
        => string.IsNullOrEmpty(resourceKey) ? string.Empty : resourceKey.TrimEnd('/').Split('/').Last();
}

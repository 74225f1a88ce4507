// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Localization;

/// <summary>Translated UI strings. The stand-in holds no translations: a key answers the given
/// fallback.</summary>
public abstract class LocalizationService
{
    public virtual string GetString(string resourceKey, string fallback) => fallback;
}

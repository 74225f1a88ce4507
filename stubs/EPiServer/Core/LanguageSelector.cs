// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;

namespace EPiServer.Core;

/// <summary>Which language of a content item to load: a given one (optionally falling back to the
/// master language) or the master language itself.</summary>
public class LanguageSelector
{
    public LanguageSelector(string? languageBranch) => LanguageBranch = languageBranch ?? string.Empty;

    private LanguageSelector(string? languageBranch, bool fallbackToMaster, bool master)
        : this(languageBranch)
    {
        FallbackToMaster = fallbackToMaster;
        IsMasterLanguage = master;
    }

    public string LanguageBranch { get; }

    public CultureInfo Language => string.IsNullOrEmpty(LanguageBranch) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(LanguageBranch);

    public bool FallbackToMaster { get; }

    public bool IsMasterLanguage { get; }

    public static LanguageSelector MasterLanguage() => new(null, false, true);

    public static LanguageSelector AutoDetect(bool enableMasterLanguageFallback) => new(null, enableMasterLanguageFallback, false);

    public static LanguageSelector Fallback(string languageBranch, bool allowMasterLanguage) => new(languageBranch, allowMasterLanguage, false);
}

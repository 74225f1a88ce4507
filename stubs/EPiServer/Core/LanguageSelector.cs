// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;
namespace EPiServer.Core;

/// <summary>Which language branch of content to load.</summary>
public class LanguageSelector
{
    public LanguageSelector(string? languageBranch)
    {
        LanguageBranch = languageBranch ?? string.Empty;
    }

    public string LanguageBranch { get; }

    /// <summary>Load the content's master language instead of a given one.</summary>
    public bool IsMasterLanguage { get; private init; }

    /// <summary>When the language branch is missing, fall back to the master language.</summary>
    public bool FallbackToMaster { get; private init; }

    public CultureInfo Language => string.IsNullOrEmpty(LanguageBranch) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(LanguageBranch);

    public static LanguageSelector MasterLanguage() => new(null) { IsMasterLanguage = true };

    public static LanguageSelector Fallback(string languageBranch, bool useMasterLanguageAsFallback)
        => new(languageBranch) { FallbackToMaster = useMasterLanguageAsFallback };

    public static LanguageSelector AutoDetect() => new(CultureInfo.CurrentUICulture.Name);
}

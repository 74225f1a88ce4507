// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;

namespace EPiServer.Core;

public class LanguageLoaderOption
{
    public CultureInfo? Language { get; init; }

    public bool FallbackToMaster { get; init; }

    public static LanguageLoaderOption FallbackWithMaster(CultureInfo? language = null) => new() { Language = language, FallbackToMaster = true };
}

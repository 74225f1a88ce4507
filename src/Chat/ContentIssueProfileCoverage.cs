/*
 * Checks whether site profiles have had content issue scans, either any scan in a supported
 * category or at least one scanned profile for every given category.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ContentIssueProfileCoverage
{
    public static bool HasScan(IEnumerable<SiteProfile> profiles) =>
        profiles.Any(profile =>
            SupportedProfileCategories.IsSupportedValue(profile.Category)
            && profile.LastScanned.HasValue);

    /// <summary>
    /// An empty category list counts as complete.
    /// </summary>
    public static bool IsComplete(
        IEnumerable<SiteProfile> profiles,
        IEnumerable<SiteProfileCategory> categories) =>
        categories.All(category => profiles.Any(profile =>
            (SiteProfileCategory)profile.Category == category
            && profile.LastScanned.HasValue));
}

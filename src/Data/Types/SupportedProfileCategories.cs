/*
 * Tells whether a site profile's stored category value (an int) is one the content issue scanner
 * handles (SiteProfileCategoryExtensions.IssueScannerCategories).
 */
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Data.Types;

internal static class SupportedProfileCategories
{
    public static bool IsSupportedValue(int category)
        => Enum.IsDefined(typeof(SiteProfileCategory), category)
           && ((SiteProfileCategory)category).IsIssueScannerCategory();
}

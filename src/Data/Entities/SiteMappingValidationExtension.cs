/*
 * Checks whether a site mapping holds enough settings to use each Google service. Each check
 * returns a single boolean. All checks count null, empty or whitespace-only text as missing.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public static class SiteMappingValidationExtension
{
    public static bool HasValidGoogleSearchConsoleSettings(this SiteMapping siteMapping, bool useOAuth)
    {
        // When useOAuth is false, the CMS user id is skipped. For example, with the email and URL
        // set but no user id, the mapping passes only when useOAuth is false.
        return (!useOAuth || !string.IsNullOrWhiteSpace(siteMapping.GscCmsUserId))
               && !string.IsNullOrWhiteSpace(siteMapping.GscEmail)
               && !string.IsNullOrWhiteSpace(siteMapping.GscUrl);
    }

    public static bool HasValidGoogleAnalyticsSettings(this SiteMapping siteMapping, bool useOAuth)
    {
        // Uses the same OAuth rule as Search Console, and also requires the account, property,
        // property display name and data stream id; the stream display name and country are not
        // checked.
        return (!useOAuth || !string.IsNullOrWhiteSpace(siteMapping.GaCmsUserId))
               && !string.IsNullOrWhiteSpace(siteMapping.GaEmail)
               && !string.IsNullOrWhiteSpace(siteMapping.GaUrl)
               && !string.IsNullOrWhiteSpace(siteMapping.GaAccountId)
               && !string.IsNullOrWhiteSpace(siteMapping.GaPropertyId)
               && !string.IsNullOrWhiteSpace(siteMapping.GaPropertyDisplayName)
               && !string.IsNullOrWhiteSpace(siteMapping.GaDataStreamId);
    }

    public static bool HasValidGoogleAdsSettings(this SiteMapping siteMapping)
    {
        // Has no OAuth switch: the customer, login customer, email and currency code must all be
        // set, while names, the manager flag and the CMS user id are not checked.
        return !string.IsNullOrWhiteSpace(siteMapping.GoogleAdsCustomerId)
               && !string.IsNullOrWhiteSpace(siteMapping.GoogleAdsLoginCustomerId)
               && !string.IsNullOrWhiteSpace(siteMapping.GoogleAdsEmail)
               && !string.IsNullOrWhiteSpace(siteMapping.GoogleAdsCurrencyCode);
    }
}

/*
 * String keys for the content-freshness rule: its subject, the detail key that holds the
 * last-modified date, and localization keys for a valid, outdated or missing-date result.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.ContentFreshness;

internal static class ContentFreshnessConstants
{
    public const string Subject = "contentFreshness";
    public const string CheckType = "";
    
    public static class AdditionalData
    {
        public static class AssessmentDetails
        {
            public const string LastModifiedDate = "lastModifiedDate";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
        public const string IsOutdated = "outdated";
        public const string MissingDate = "missingDate";
    }
}

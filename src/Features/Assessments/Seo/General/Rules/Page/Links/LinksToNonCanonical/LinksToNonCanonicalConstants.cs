/*
 * Keys for the links-to-non-canonical rule: detail keys for the error count and the URL list, and
 * results for valid or has issue.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.LinksToNonCanonical;

internal static class LinksToNonCanonicalConstants
{
    public const string Subject = "linksToNonCanonical";
    public const string CheckType = "";

    public static class AdditionalData
    {
        public static class AssessmentDetail
        {
            public const string ErrorCount = "errorCount";
            public const string UrlList = "urlList";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
        public const string HasIssue = "hasIssue";
    }
}

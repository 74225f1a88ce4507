/*
 * Keys shared by the URL rule and its checker: the subject name, the check type, the names under
 * which the length and the limit are stored in result data, and one localization key for each
 * outcome.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Urls;

public class UrlConstants
{
    public const string Subject = "url";
    public const string CheckType = "";

    public static class AdditionalData
    {
        public const string MaxLength = "maxLength";

        public static class AssessmentDetails
        {
            public const string Length = "length";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
        public const string HasIssue = "hasIssue";
        public const string TooLong = "tooLong";
        public const string HasUnderscore = "hasUnderscore";
    }
}

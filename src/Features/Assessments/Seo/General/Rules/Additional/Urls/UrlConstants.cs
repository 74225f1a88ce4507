/*
 * Keys shared by the URL rule and its checkers: the subject, the check type, the localization keys
 * for each outcome, and the names used for length values in assessment details.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.Urls
{
    public class UrlConstants
    {
        public const string Subject = "url";
        public const string CheckType = "";

        public static class Localization
        {
            public const string Valid = "valid";
            public const string HasIssue = "hasIssue";
            public const string TooLong = "tooLong";
            public const string HasUnderscore = "hasUnderscore";
        }

        public static class AdditionalData
        {
            public const string MaxLength = "maxLength";

            public static class AssessmentDetails
            {
                public const string Length = "length";
            }
        }
    }
}

/*
 * Keys for the HTTP status code rule: a detail key for the status code and results for valid, 4xx
 * and 5xx responses.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.HttpStatusCode;

internal static class HttpStatusCodeConstants
{
    public const string Subject = "httpStatusCode";
    public const string CheckType = "";
    
    public static class AdditionalData
    {
        /// <summary>
        /// This nested class is AssessmentDetail, singular, while some other rules use
        /// AssessmentDetails.
        /// </summary>
        public static class AssessmentDetail
        {
            public const string StatusCode = "statusCode";
        }
    }
    
    public static class Localization
    {
        public const string Valid = "valid";
        public const string Is4xx = "is4xx";
        public const string Is5xx = "is5xx";
    }
}

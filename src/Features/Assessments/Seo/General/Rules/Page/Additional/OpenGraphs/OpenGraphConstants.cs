/*
 * Keys and ordering for the Open Graph rule. They cover the subject, data keys for the tag count
 * and tag list, and an existence check at order 10. That check's result keys tell apart missing
 * baseline tags, missing recommended tags, or both.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.OpenGraphs;

internal static class OpenGraphConstants
{
    public const string Subject = "openGraph";

    public static class AdditionalData
    {
        /// <summary>
        /// Count appears both at the top of AdditionalData and under AssessmentDetails, with the
        /// same text.
        /// </summary>
        public const string Count = "count";

        public static class AssessmentDetails
        {
            public const string Count = "count";
            public const string Tags = "tags";
        }
    }

    public static class Existence
    {
        public const string CheckType = "existence";

        public static class ExecutionOrder
        {
            public const int MissingRequiredTags = 10;
        }

        public static class Localization
        {
            public const string MissingBaselineAndRecommended = "missing";
            public const string MissingBaseline = "missingBaseline";
            public const string MissingRecommended = "missingRecommended";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
    }
}

/*
 * Keys for the Open Graph rule: its subject, the names of its additional data and detail entries,
 * the ordering of its existence check, and the message keys for its results.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.OpenGraphs;

internal static class OpenGraphConstants
{
    public const string Subject = "openGraph";

    public static class AdditionalData
    {
        /// <summary>
        /// The same "count" key is used for the rule's additional data and, separately, inside each
        /// assessment's details.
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
            /// <summary>
            /// The existence check has only this one order value.
            /// </summary>
            public const int MissingRequiredTags = 10;
        }

        public static class Localization
        {
            /// <summary>
            /// Used when both the baseline and the recommended tag groups are absent. The two keys
            /// below cover the case where only one group is missing.
            /// </summary>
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

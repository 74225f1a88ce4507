/*
 * Keys for the body-content rule: its subject, the word-count data and detail names, the ordering
 * of its length check and the message keys for length results.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Content;

internal static class ContentConstants
{
    public const string Subject = "content";

    public static class AdditionalData
    {
        /// <summary>
        /// "wordCount" appears both as top-level additional data and inside the details next to the
        /// minimum.
        /// </summary>
        public const string WordCount = "wordCount";

        public static class AssessmentDetails
        {
            public const string WordCount = "wordCount";
            public const string MinWordCount = "minWordCount";
        }
    }

    public static class ExecutionOrder
    {
        /// <summary>
        /// Order 20, so with other checks ordered at 10 this one comes later.
        /// </summary>
        public const int LengthCheck = 20;
    }

    public static class Length
    {
        public const string CheckType = "length";

        public static class Localization
        {
            /// <summary>
            /// The length messages range from empty through tooShort to short. Content that is long
            /// enough gets the shared valid key.
            /// </summary>
            public const string Empty = "empty";
            public const string TooShort = "tooShort";
            public const string Short = "short";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
    }
}

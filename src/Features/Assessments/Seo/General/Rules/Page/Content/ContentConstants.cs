/*
 * Keys for the content rule: word count data keys, and a length check at order 20 that grades
 * content as empty, too short or short.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Content;

internal static class ContentConstants
{
    public const string Subject = "content";

    public static class AdditionalData
    {
        /// <summary>
        /// WordCount is repeated here and under AssessmentDetails with the same key text, next to
        /// MinWordCount.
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
        public const int LengthCheck = 20;
    }

    public static class Length
    {
        public const string CheckType = "length";

        public static class Localization
        {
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

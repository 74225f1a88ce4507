/*
 * Keys and the word limit for the sentence-length readability rule, with a count in the additional
 * data and a word count and name in each detail.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Readability.Sentence;

internal static class SentenceConstants
{
    /// <summary>
    /// Word limit for a single sentence. Being const, its value is compiled into every place that
    /// uses it.
    /// </summary>
    public const int MaxWordsPerSentence = 25;

    public const string Subject = "sentence";

    public static class AdditionalData
    {
        public const string Count = "count";

        public static class AssessmentDetails
        {
            public const string WordCount = "wordCount";
            public const string Name = "name";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
        /// <summary>
        /// The only failure message: the rule reports valid or tooLong.
        /// </summary>
        public const string TooLong = "tooLong";
    }
}

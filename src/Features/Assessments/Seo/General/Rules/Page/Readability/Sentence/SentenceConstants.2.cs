/*
 * Keys and the limit for the sentence rule. MaxWordsPerSentence is 25, so a 30-word sentence
 * exceeds it. Details carry the word count and a name.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Readability.Sentence;

internal static class SentenceConstants
{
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
        public const string TooLong = "tooLong";
    }
}

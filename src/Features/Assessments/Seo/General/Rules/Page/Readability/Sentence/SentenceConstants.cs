/*
 * Sentence constants. Threshold is a strict word limit, so a sentence of 25 words is fine and one
 * of 26 is too long; Count names the too-long tally in result data.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Readability.Sentence;

public static class SentenceConstants
{
    public const string Subject = "sentence";
    public const int Threshold = 25;

    public static class AdditionalData
    {
        public const string Count = "count";
    }

    public static class Localization
    {
        public const string Valid = "valid";
        public const string TooLong = "tooLong";
    }
}

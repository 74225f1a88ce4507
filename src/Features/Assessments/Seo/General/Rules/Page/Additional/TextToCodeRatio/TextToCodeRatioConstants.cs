/*
 * Keys for the text-to-code ratio rule. They include data keys for the measured ratio, which is
 * repeated under AssessmentDetails, and its threshold. Localization keys grade the result as
 * healthy, low or critical.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.TextToCodeRatio;

internal static class TextToCodeRatioConstants
{
    public const string Subject = "textToCodeRatio";
    public const string CheckType = "";

    public static class AdditionalData
    {
        public const string Ratio = "ratio";
        
        public static class AssessmentDetails
        {
            public const string Threshold = "threshold";
            public const string Ratio = "ratio";
        }
    }

    public static class Localization
    {
        public const string Healthy = "healthy";
        public const string Low = "low";
        public const string Critical = "critical";
    }
}

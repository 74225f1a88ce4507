/*
 * Keys for the image alt-text rule: its subject, a detail name key, the ordering of its single
 * check, and the message keys for valid, missing or empty alt text.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.AltText;

internal static class AltTextConstants
{
    public const string Subject = "altText";

    public static class AdditionalData
    {
        public static class AssessmentDetails
        {
            public const string Name = "name";
        }
    }

    public static class ExecutionOrder
    {
        public const int MissingOrEmptyCheck = 10;
    }

    public static class Localization
    {
        public const string Valid = "valid";
        public const string Missing = "missing";
        public const string Empty = "empty";
        /// <summary>
        /// Combined key for results where some alt text is missing and some is empty.
        /// </summary>
        public const string MissingOrEmpty = "missingOrEmpty";
    }
}

/*
 * Keys for the alt text rule: localization keys for valid, missing, empty or missing-or-empty alt
 * text, a detail key naming the image, and a check order of 10.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.AltText;

internal static class AltTextConstants
{
    public const string Subject = "altText";

    public static class AdditionalData
    {
        public static class AssessmentDetails
        {
            public const string Name = "name";
            /// <summary>
            /// DefaultName holds display text, not a key, unlike its sibling Name.
            /// </summary>
            public const string DefaultName = "Image";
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
        public const string MissingOrEmpty = "missingOrEmpty";
    }
}

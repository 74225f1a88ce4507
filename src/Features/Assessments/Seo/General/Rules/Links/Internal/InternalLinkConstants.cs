/*
 * Holds the keys and the one numeric limit shared by the internal-link rules and checkers: the
 * subject, the check type of the broken and count checks, keys for data attached to results, and
 * localization keys for each outcome. Several nested members hold the same text, count.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links.Internal;

public class InternalLinkConstants
{
    public const string Subject = "internalLink";

    public static class Broken
    {
        public const string CheckType = "broken";

        public static class AdditionalData
        {
            public static class AssessmentDetails
            {
                public const string Count = "count";
            }
        }

        public static class Localization
        {
            public const string Valid = "valid";
            public const string Broken = "broken";
        }
    }

    public static class Count
    {
        /// <summary>
        /// InternalLinkCountChecker reports 100 or more internal links as TooMany.
        /// </summary>
        public const int Threshold = 100;
        public const string CheckType = "count";
        public static class AdditionalData
        {
            public const string Count = "count";

            public static class AssessmentDetails
            {
                public const string Count = "count";
            }
        }

        public static class Localization
        {
            public const string Valid = "valid";
            public const string NoInternalLinks = "noInternalLinks";
            public const string TooFew = "tooFew";
            public const string TooMany = "tooMany";
        }
    }
}

/*
 * Keys and limits for the internal link rule, grouped by its two checks: Count judges how many
 * internal links a page has, and Broken tests whether they answer. ExecutionOrder gives the count
 * check 10 and the broken check 20. The broken check's precondition refers to the count check's
 * type and its noInternalLinks key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal;

public class InternalLinkConstants
{
    public const string Subject = "internalLink";

    public static class Count
    {
        /// <summary>
        /// The upper limit is inclusive: a page with 100 or more internal links has too many, while
        /// 99 is still fine.
        /// </summary>
        public const int Threshold = 100;
        public const int ExecutionOrder = 10;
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

    public static class Broken
    {
        public const int ExecutionOrder = 20;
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

    public static class Localization
    {
        public const string Valid = "valid";
    }
}

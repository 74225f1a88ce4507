/*
 * Keys and numbers for the meta description rule. There are existence and length checks, each with
 * its own check type, execution order and result keys, plus the recommended length band.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions;

internal static class MetaDescriptionConstants
{
    public const string Subject = "metaDescription";

    /// <summary>
    /// The recommended band is 100 to 160, so a 130-character description falls inside it, 90 falls
    /// below it and 170 falls above it.
    /// </summary>
    public const int RecommendationMinLength = 100;
    public const int RecommendationMaxLength = 160;

    public static class Existence
    {
        public const string CheckType = "existence";

        public static class ExecutionOrder
        {
            /// <summary>
            /// Within existence, the missing check (10) is ordered before the multiple check (20).
            /// </summary>
            public const int Missing = 10;
            public const int Multiple = 20;
        }

        public static class Localization
        {
            public const string Exist = "exist";
            public const string Missing = "missing";
            public const string MultipleExist = "multipleExist";
        }
    }

    public static class Length
    {
        public const string CheckType = "length";

        public static class ExecutionOrder
        {
            /// <summary>
            /// Within length, the empty check (10) is ordered before length grading (20), which has
            /// five grades from tooShort to tooLong.
            /// </summary>
            public const int Empty = 10;
            public const int LengthOrder = 20;
        }

        public static class Localization
        {
            public const string Empty = "empty";
            public const string TooShort = "tooShort";
            public const string Short = "short";
            public const string Optimal = "optimal";
            public const string Long = "long";
            public const string TooLong = "tooLong";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
    }
}

/*
 * Keys for the meta description rule: its subject, the existence and length check types, an order
 * for each check within its type, and the message keys for each outcome.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.MetaDescriptions;

internal static class MetaDescriptionConstants
{
    public const string Subject = "metaDescription";

    public static class Existence
    {
        public const string CheckType = "existence";

        public static class ExecutionOrder
        {
            /// <summary>
            /// The missing check runs at 10, before the multiple check at 20, so absence is
            /// reported before duplicates are looked at.
            /// </summary>
            public const int Missing = 10;
            public const int Multiple = 20;
        }

        public static class Localization
        {
            /// <summary>
            /// "exist" is a positive existence message, separate from the rule-wide valid key.
            /// </summary>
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
            /// Within the length type, the empty case at 10 is handled before the length bands at
            /// 20.
            /// </summary>
            public const int Empty = 10;
            public const int LengthOrder = 20;
        }

        public static class Localization
        {
            /// <summary>
            /// Six ordered bands run from empty through tooShort, short, optimal and long to
            /// tooLong, with optimal in the middle as the target.
            /// </summary>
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

/*
 * Keys for the title rule: existence results (missing, empty, multiple), five length grades, and
 * one ordering shared by all its checks.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles;

internal static class TitleConstants
{
    public const string Subject = "title";

    /// <summary>
    /// The ordering values are 0 for missing, 10 for multiple titles and 20 for length. Unlike the
    /// other rules, the missing check starts at 0.
    /// </summary>
    public static class ExecutionOrder
    {
        public const int MissingCheck = 0;
        public const int MultipleExistCheck = 10;
        public const int LengthCheck = 20;
    }

    public static class Existence
    {
        public const string CheckType = "existence";

        public static class Localization
        {
            public const string Missing = "missing";
            public const string Empty = "empty";
            public const string MultipleExist = "multipleExist";
        }
    }

    public static class Length
    {
        public const string CheckType = "length";

        public static class Localization
        {
            /// <summary>
            /// Empty appears under both Existence and Length with the same key text.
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

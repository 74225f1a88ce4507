/*
 * Keys for the page title rule: its subject, one ordering shared by all its checks, the existence
 * and length check types and their message keys.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Titles;

internal static class TitleConstants
{
    public const string Subject = "title";

    /// <summary>
    /// Unlike the meta description keys, one ordering spans both check types: missing at 0, then
    /// multiple at 10, then length at 20.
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
            /// <summary>
            /// "empty" appears under both existence and length, with the same value.
            /// </summary>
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
            /// The length bands mirror the meta description bands, from empty through optimal to
            /// tooLong.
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

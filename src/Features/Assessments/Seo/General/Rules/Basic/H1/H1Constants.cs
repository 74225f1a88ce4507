/*
 * Keys for the page heading rule: its subject, an existence check with one order value, a length
 * check, and the message keys for missing, multiple or empty headings.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.H1;

internal static class H1Constants
{
    public const string Subject = "h1";

    public static class Existence
    {
        public const string CheckType = "existence";

        public static class ExecutionOrder
        {
            public const int Missing = 10;
        }

        public static class Localization
        {
            public const string Missing = "missing";
            /// <summary>
            /// Shares the existence check type with missing, but only the missing case has its own
            /// order value.
            /// </summary>
            public const string MultipleExist = "multipleExist";
        }
    }

    public static class Length
    {
        public const string CheckType = "length";

        public static class Localization
        {
            /// <summary>
            /// This length check defines only an empty-heading message and no size bands.
            /// </summary>
            public const string Empty = "Empty";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
    }
}

/*
 * Keys for the H1 rule, split into an existence check (missing or multiple H1 elements) and a
 * length check. Each check has its own check type, and Valid is shared at the top level.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.H1;

internal static class H1Constants
{
    public const string Subject = "h1";

    public static class Existence
    {
        public const string CheckType = "existence";

        public static class ExecutionOrder
        {
            /// <summary>
            /// Only the existence check declares an execution order here, set to 10.
            /// </summary>
            public const int Missing = 10;
        }

        public static class Localization
        {
            public const string Missing = "missing";
            public const string MultipleExist = "multipleExist";
        }
    }

    public static class Length
    {
        public const string CheckType = "length";

        public static class Localization
        {
            public const string Empty = "Empty";
        }
    }

    public static class Localization
    {
        public const string Valid = "valid";
    }
}

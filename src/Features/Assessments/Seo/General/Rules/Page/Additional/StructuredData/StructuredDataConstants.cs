/*
 * Holds the strings and numbers shared by the structured-data rule and its two checkers: the
 * subject, the check type each checker reports, its execution order and the localization keys of
 * its results.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData
{
    public class StructuredDataConstants
    {
        public const string Subject = "structuredData";

        public static class Existence
        {
            public const string CheckType = "existence";
            
            public static class ExecutionOrder
            {
                /// <summary>
                /// The existence checker's order, 10, is lower than the validation checker's order
                /// of 20.
                /// </summary>
                public const int MissingCheck = 10;
            }
            
            public static class Localization
            {
                public const string Missing = "missing";
            }
        }

        public static class Validation
        {
            public const string CheckType = "validation";

            public static class ExecutionOrder
            {
                public const int ValidCheck = 20;
            }
            
            public static class Localization
            {
                public const string Invalid = "invalid";
            }
        }

        public static class Localization
        {
            public const string Valid = "valid";
        }
    }
}

/*
 * Keys for the structured-data rule, grouped by check type: existence with order 10 and a missing
 * key, and validation with order 20 and an invalid key, plus the shared subject and the success
 * key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.StructuredData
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
                /// Kept below Validation.ExecutionOrder.ValidCheck (20), so the existence checker
                /// has the earlier order value.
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

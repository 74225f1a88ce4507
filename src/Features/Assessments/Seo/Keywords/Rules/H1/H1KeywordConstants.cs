/*
 * Holds the subject, check type and localization segments used to build message keys for the H1
 * keyword check.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.H1;

internal class H1KeywordConstants
{
    public const string Subject = "h1";
    public static class Existence
    {
        public const string CheckType = "existence";
        public static class Localization
        {
            public const string Exist = "exist";
            public const string Missing = "missing";
        }
    }
    public static class Localization
    {
        public const string Valid = "valid";
    }
}

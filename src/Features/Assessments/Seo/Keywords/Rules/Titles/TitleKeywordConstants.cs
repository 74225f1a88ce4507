/*
 * Holds the subject, check type and localization segments used to build title keyword message
 * keys, plus the name under which the keyword is stored in detail data.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Titles;

internal class TitleKeywordConstants
{
    public const string Subject = "title";
    public static class Existence
    {
        public const string CheckType = "existence";
        
        public static class Localization
        {
            public const string Exist = "exist";
            public const string Missing = "missing";
        }
    }
    
    public static class AdditionalData
    {
        public static class AssessmentDetails
        {
            public const string Keyword = "keyword";
        }
    }
}

/*
 * Keys for the redirect rule, which has two checks. A redirect count check at order 10 is graded
 * low or high, and a protocol check at order 20 reports mixed protocols.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect;

internal static class RedirectConstants
{
    public const string Subject = "redirect";
    public const string CheckType = "";
    
    public static class AdditionalData
    {
        public static class AssessmentDetail
        {
            public const string Count = "count";
        }
    }

    public static class Count
    {
        public const string CheckType = "redirectCount";
        
        /// <summary>
        /// Each check here stores its ExecutionOrder as a plain int constant, not in a nested
        /// ExecutionOrder class.
        /// </summary>
        public const int ExecutionOrder = 10;
        
        public static class Localization
        {
            public const string Low = "low";
            public const string High = "high";
        }
    }

    public static class Localization
    {
        public const string Optimal = "optimal";
    }

    public static class Protocol
    {
        public const string CheckType = "protocol";
        
        public const int ExecutionOrder = 20;
        
        public static class Localization
        {
            public const string Mixed = "mixed";
        }
    }
}

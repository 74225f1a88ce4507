/*
 * Keys for the page sitemap rule: the subject, a detail key for the URL, and results for valid or
 * missing.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Sitemap;

internal static class SitemapConstants
{
    public const string Subject = "sitemapsPage";
    public const string CheckType = "";
    
    public static class AdditionalData
    {
        public static class AssessmentDetail
        {
            public const string Url = "url";
        }
    }
    
    public static class Localization
    {
        public const string Valid = "valid";
        public const string Missing = "missing";
    }
}

/*
 * Subject and localization keys for the noindex rule: valid, or flagged as noindex.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Noindex;

internal static class NoindexConstants
{
    public const string Subject = "noindex";
    public const string CheckType = "";
    
    public static class Localization
    {
        public const string Valid = "valid";
        public const string Noindex = "noindex";
    }
}

/*
 * Subject and localization keys for the nofollow rule: valid, or flagged as nofollow.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Nofollow;

internal static class NofollowConstants
{
    public const string Subject = "nofollow";
    public const string CheckType = "";
    
    public static class Localization
    {
        public const string Valid = "valid";
        public const string Nofollow = "nofollow";
    }
}

/*
 * Subject and localization keys for the dead-end page rule: a valid result or a dead end.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.DeadEndPage;

internal static class DeadEndPageConstants
{
    public const string Subject = "deadEndPage";
    public const string CheckType = "";
    
    public static class Localization
    {
        public const string Valid = "valid";
        public const string DeadEnd = "deadEnd";
    }
}

/*
 * Subject and localization keys for the canonical link rule. Missing, EmptyHref,
 * RelativePathWarning and Malformed share their names with CanonicalValidationError members.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.CanonicalLink;

internal static class CanonicalLinkConstants
{
    public const string Subject = "canonicalLink";
    public const string CheckType = "";

    public static class Localization
    {
        public const string Valid = "valid";
        public const string Missing = "missing";
        public const string EmptyHref = "emptyHref";
        public const string RelativePathWarning = "relativePathWarning";
        public const string Malformed = "malformed";
    }
}

/*
 * Holds the four lowercase string keys that group SEO assessments: basic, additional, readability
 * and links.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal static class PageAssessmentCategories
{
    public static class Seo
    {
        public const string Basic = "basic";
        public const string Additional = "additional";
        public const string Readability = "readability";
        public const string Links = "links";
    }
}

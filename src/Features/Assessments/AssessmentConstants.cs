/*
 * Shared keys of the live page rules (Rules.Page.*): subjects, check types and localization
 * segments. Their values are the same literals the per-rule constant classes beside each rule
 * use (for example NoindexConstants.Subject = "noindex"), so rules and checkers that mix the two
 * still agree on Subject and CheckType.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal static class AssessmentConstants
{
    public static class CheckTypes
    {
        public const string Empty = "";
    }

    public static class Localization
    {
        public const string Valid = "valid";
    }
}

internal static class SeoSubjects
{
    public const string Content = "content";
    public const string DeadEndPage = "deadEndPage";
    public const string HttpStatusCode = "httpStatusCode";
    public const string Nofollow = "nofollow";
    public const string Noindex = "noindex";
    public const string Redirect = "redirect";
    public const string SitemapsPage = "sitemapsPage";
}

internal static class SeoIssueCheckTypes
{
    /// <summary>
    /// The rules that list [""] as their check types accept the checkers reporting Default.
    /// </summary>
    public const string Default = "";
    public const string Length = "length";
    public const string Protocol = "protocol";
    public const string RedirectCount = "redirectCount";
}

internal static class AssessmentTranslationKeys
{
    public const string High = "high";
    public const string Low = "low";
    public const string Missing = "missing";
    public const string Mixed = "mixed";
    public const string Is4xx = "is4xx";
    public const string Is5xx = "is5xx";
    public const string Nofollow = "nofollow";
    public const string Noindex = "noindex";
    public const string Optimal = "optimal";
    public const string Short = "short";
    public const string TooShort = "tooShort";
    public const string Valid = "valid";
}

/// <summary>
/// Check types by area. The canonical link and text-to-code-ratio checkers report an empty check
/// type, which is what their rules list through these names.
/// </summary>
internal static class CheckTypeConstants
{
    public static class BasicSeo
    {
        public static class SearchSnippet
        {
            public static class Title
            {
                public static class MissingOrEmpty
                {
                    public const string CheckType = "";
                }
            }
        }
    }

    public static class AdditionalSeo
    {
        public static class TextToCodeRatio
        {
            public const string CheckType = "";
        }
    }
}

internal static class SiteScoreConstants
{
    /// <summary>
    /// A page or site score runs from 0 to MaxScore; the rules of one assessment share it.
    /// </summary>
    public const double MaxScore = 100;
}

/// <summary>
/// LengthCriterion.LengthType: Range gives the bounds shown to editors, TooShort and TooLong
/// grade a length that falls in their band.
/// </summary>
public enum LengthConditionType
{
    Range,
    TooShort,
    TooLong
}

/// <summary>
/// LengthCriterion.Severity, with the values of Data.Enums.Severity (Correct, Warning, Error).
/// </summary>
public enum LengthSeverity
{
    Correct,
    Warning,
    Error
}

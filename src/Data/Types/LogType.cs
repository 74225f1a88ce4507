namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// Log kinds: text generation plus one kind per assessment area.
/// </summary>
public enum LogType
{
    TextGeneration,
    AssessmentSeo,
    AssessmentPerformance,
    AssessmentAccessibility,
    AssessmentSecurity,
    AssessmentSearch,
    SiteProfileAssessment
}

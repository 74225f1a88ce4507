/*
 * A checker of the target keyword assessment; the keyword rules pick theirs by Subject and CheckType.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules;

public interface ITargetKeywordSeoIssueChecker : IIssueChecker<TargetKeywordPageAssessmentContext>;

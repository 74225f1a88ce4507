/*
 * Warns when any sentence in the page's content text has more than 25 words and passes otherwise.
 * It returns no result when there is no text to split, so empty pages are neither rewarded nor
 * penalized.
 */
using EPiServer;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Readability.Sentence;

internal class SentenceLengthChecker : SentenceIssueCheckerBase
{
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    public override Task<AssessmentResult?> CheckAsync(GeneralSeoPageAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        if (string.IsNullOrWhiteSpace(context.ContentText))
        {
            return NullAssessmentResult();
        }
        
        var sentences = SentenceSplitter.Split(context.ContentText);

        // Guards against the splitter producing no sentences at all.
        if (sentences.Count == 0)
        {
            return NullAssessmentResult();
        }

        // The comparison is strict: a 25-word sentence passes and a 26-word sentence counts as
        // long.
        var longSentenceCount = sentences.Where(s => s.WordCount > 25).ToList().Count;
        // The count is attached to both outcomes, and it is 0 on a pass.
        var additionalData = new Dictionary<string, object>
        {
            { "count", longSentenceCount }
        };

        if (longSentenceCount > 0)
        {
            var assessmentDetails = CreateAssessmentDetails("tooLong", null, null, additionalData);
            return CreateAssessmentResultTask(AssessmentSeverity.Warning, "tooLong", totalMaxScore, normalizedPercentage, additionalData, assessmentDetails);
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, "valid", totalMaxScore, normalizedPercentage, additionalData);
    }
}

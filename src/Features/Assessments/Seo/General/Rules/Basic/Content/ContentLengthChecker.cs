/*
 * Grades the page's text length in words, as counted by StringHelpers.CountWords over the
 * context's content text. Under 600 words fails: more than 300 gives Warning Short, and 300 or
 * fewer gives Error TooShort. Both failures carry details with the count and the 600-word target,
 * and 600 or more passes as Valid.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Content;

using Dorvatix.CMS.AiAssistant.Helpers;

using static GeneralSeoConstants.Localization;

internal class ContentLengthChecker : ContentIssueCheckerBase
{
    private const int _recommendedMinWordCount = 600;
    /// <summary>
    /// Exclusive lower bound of the warning band: a count equal to it is already TooShort.
    /// </summary>
    private const int _shortMinWordCount = 300;

    public override string CheckType => GeneralSeoConstants.CheckTypes.Length;
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
    public override int ExecutionOrder => 20;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        var wordCount = StringHelpers.CountWords(context.ContentText);

        var messageData = new Dictionary<string, object?>
        {
            { GeneralSeoConstants.Localization.WordCount, wordCount }
        };

        if(wordCount < _recommendedMinWordCount)
        {
            // Example: 301 words give Warning Short, 300 give Error TooShort, and 600 skip both
            // branches to Pass.
            if(wordCount > _shortMinWordCount)
            {
                var details = CreateAssessmentDetails(
                    context,
                    Short,
                    wordCount,
                    _recommendedMinWordCount);

                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    Short,
                    totalMaxScore,
                    normalizedPercentage,
                    messageData,
                    details);
            }
            else
            {
                // The details show the recommended minimum as the target, not the 300 cutoff.
                var details = CreateAssessmentDetails(
                    context,
                    TooShort,
                    wordCount,
                    _recommendedMinWordCount);

                return CreateAssessmentResultTask(
                    AssessmentSeverity.Error,
                    TooShort,
                    totalMaxScore,
                    normalizedPercentage,
                    messageData,
                    details);
            }
        }

        return CreateAssessmentResultTask(
            AssessmentSeverity.Pass,
            Valid,
            totalMaxScore,
            normalizedPercentage,
            messageData);
    }
}

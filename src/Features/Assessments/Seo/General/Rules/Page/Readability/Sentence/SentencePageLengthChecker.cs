/*
 * Warns when any sentence of the page text has more words than the threshold. SentenceSplitter
 * splits the text, and each sentence's word count is compared with SentenceConstants.Threshold.
 * The number of long sentences goes into the result data whether the page passes or not, but only
 * a warning also gets a detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Readability.Sentence;

internal class SentencePageLengthChecker : SentencePageIssueCheckerBase
{
    public const string IdRaw = "8843c6b7-8b38-4485-bfbb-5c0e37624e20";

    public static Guid IdValue = new(IdRaw);
    public override Guid Id => IdValue;

    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    public override AssessmentPriority Priority => AssessmentPriority.Medium;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore,
        double normalizedPercentage)
    {
        // Empty or whitespace-only text yields the base class's null result rather than a pass.
        if (string.IsNullOrWhiteSpace(context.ContentText))
        {
            return NullAssessmentResult();
        }

        var sentences = SentenceSplitter.Split(context.ContentText);
        if (sentences.Count == 0)
        {
            return NullAssessmentResult();
        }

        // Sentences longer than 25 words are considered too long
        int tooLongCount = sentences
            .Where(s => s.WordCount > SentenceConstants.Threshold)
            .ToList()
            .Count;

        var additionalData = new Dictionary<string, object>
        {
            { SentenceConstants.AdditionalData.Count, tooLongCount }
        };

        // Example: sentences of 30, 12 and 27 words give count 2 and a warning. If every sentence
        // is under 26 words, the count is 0 and the page passes with that 0 in its data.
        if (tooLongCount > 0)
        {
            var details = CreateAssessmentDetails(SentenceConstants.Localization.TooLong,
                messageData: additionalData);

            return CreateAssessmentResultTask(AssessmentSeverity.Warning, SentenceConstants.Localization.TooLong,
                totalMaxScore, normalizedPercentage, additionalData, details);
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, SentenceConstants.Localization.Valid, totalMaxScore,
            normalizedPercentage, additionalData);
    }
}

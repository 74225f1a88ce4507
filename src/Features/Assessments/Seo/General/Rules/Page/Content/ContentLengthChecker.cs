/*
 * Grades the length of the page's body text against word-count bounds chosen by the page type
 * detected from its creative works. Pages of an excluded type get no result. Other pages pass at
 * or above the recommended minimum, warn between the two bounds and fail at or below the too-short
 * bound, with the word count in the result data.
 */
using EPiServer.Framework.Localization;
using EPiServer.Shell.Security;
using Dorvatix.CMS.AiAssistant.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Content;

internal class ContentLengthChecker : ContentPageIssueCheckerBase
{
    public const string IdRaw = "f9c5fa64-c7ff-4888-a708-3059b085e979";

    public static readonly Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override string CheckType => SeoIssueCheckTypes.Length;
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
    public override AssessmentPriority Priority => AssessmentPriority.Low;
    public override int ExecutionOrder => ContentConstants.ExecutionOrder.LengthCheck;

    public override Task<AssessmentResult?> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        var wordCount = StringHelpers.CountWords(context.ContentText);
        var pageType = PageTypeDetector.Detect(context.CreativeWorks);

        // An excluded type ends the check with a null result before any thresholds or data are
        // built.
        if(pageType == DetectedPageType.Excluded)
        {
            return Task.FromResult<AssessmentResult?>(null);
        }

        var threshold = GetThreshold(pageType);
        var data = new Dictionary<string, object?> { { "wordCount", wordCount } };

        // With the Article bounds of 300 and 600: 650 words passes, 450 warns as Short, and 300 or
        // fewer is TooShort, since exactly 300 is not above the too-short bound.
        if(wordCount < threshold.RecommendedMinWordCount)
        {
            if(wordCount > threshold.TooShortMaxWordCount)
            {
                return CreateAssessmentResultTask(AssessmentSeverity.Warning, AssessmentTranslationKeys.Short, totalMaxScore, normalizedPercentage, data, CreateAssessmentDetails(context, AssessmentTranslationKeys.Short, wordCount, threshold.RecommendedMinWordCount));
            }

            return CreateAssessmentResultTask(AssessmentSeverity.Error, AssessmentTranslationKeys.TooShort, totalMaxScore, normalizedPercentage, data, CreateAssessmentDetails(context, AssessmentTranslationKeys.TooShort, wordCount, threshold.RecommendedMinWordCount));
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, AssessmentTranslationKeys.Valid, totalMaxScore, normalizedPercentage, data);
    }

    /// <summary>
    /// Maps each detected type to its bounds; any type not listed, other than the excluded one
    /// handled earlier, falls to 100 and 200. Each too-short bound is below its recommended
    /// minimum, which keeps the warning band non-empty.
    /// </summary>
    private static ContentLengthThreshold GetThreshold(DetectedPageType pageType) => pageType switch
    {
        DetectedPageType.Article => new ContentLengthThreshold(TooShortMaxWordCount: 300, RecommendedMinWordCount: 600),
        DetectedPageType.Product => new ContentLengthThreshold(TooShortMaxWordCount: 50, RecommendedMinWordCount: 200),
        DetectedPageType.Category => new ContentLengthThreshold(TooShortMaxWordCount: 50, RecommendedMinWordCount: 150),
        DetectedPageType.Faq => new ContentLengthThreshold(TooShortMaxWordCount: 100, RecommendedMinWordCount: 300),
        _ => new ContentLengthThreshold(TooShortMaxWordCount: 100, RecommendedMinWordCount: 200)
    };

    readonly record struct ContentLengthThreshold(int TooShortMaxWordCount, int RecommendedMinWordCount);
}

/*
 * Flags a page's public URL when it is longer than 75 characters, contains an underscore, or both,
 * and reports a pass otherwise. The combined case is tested first so that one warning carries both
 * details, and the single-problem branches follow. The pass result has no details. Every detail
 * records the URL length through the URL checker base helper, and the too-long detail also records
 * the limit.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Urls;

internal sealed class UrlChecker : UrlPageIssueCheckerBase
{
    public const string IdRaw = "6e990078-f1aa-4d91-9983-ca7d04de8578";
    /// <summary>
    /// The limit is inclusive: a 75-character URL passes and a 76-character one is too long.
    /// </summary>
    private const int _recommendedMaxLength = 75;
    
    public static Guid IdValue = new(IdRaw);
    public override Guid Id => IdValue;

    public override string CheckType => UrlConstants.CheckType;
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
    public override AssessmentPriority Priority => AssessmentPriority.Low;
    
    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        // PublicUrl is read without a null check, so the caller must always supply it.
        var url = context.PublicUrl;
        bool tooLong = url.Length > _recommendedMaxLength;
        // An underscore anywhere in the string counts, whether it sits in the path or in the
        // query.
        bool hasUnderscore = url.Contains('_');

        // Combined issue: both too long and contains underscore
        if (tooLong && hasUnderscore)
        {
            var tooLongDetail = CreateAssessmentDetail(UrlConstants.Localization.TooLong, url, _recommendedMaxLength);
            var underscoreDetail = CreateAssessmentDetail(UrlConstants.Localization.HasUnderscore, url);
            return CreateAssessmentResultTask(AssessmentSeverity.Warning,
                UrlConstants.Localization.HasIssue, totalMaxScore, normalizedPercentage, details:
                [
                    tooLongDetail, underscoreDetail
                ]);
        }

        if (tooLong)
        {
            var detail = CreateAssessmentDetail(UrlConstants.Localization.TooLong, url, _recommendedMaxLength);
            return CreateAssessmentResultTask(AssessmentSeverity.Warning,
                UrlConstants.Localization.TooLong, totalMaxScore, normalizedPercentage, details: [detail]);
        }

        if (hasUnderscore)
        {
            var detail = CreateAssessmentDetail(UrlConstants.Localization.HasUnderscore, url);
            return CreateAssessmentResultTask(AssessmentSeverity.Warning,
                UrlConstants.Localization.HasUnderscore, totalMaxScore, normalizedPercentage, details: [detail]);
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, UrlConstants.Localization.Valid, totalMaxScore,
            normalizedPercentage);
    }
}

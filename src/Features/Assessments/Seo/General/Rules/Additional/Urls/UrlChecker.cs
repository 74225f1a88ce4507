/*
 * Flags a page's public address when it is longer than 75 characters or contains an underscore,
 * and passes it otherwise. Both tests run on the same string. The branch that is taken picks the
 * headline localization key, and each failing test adds its own detail through the base class's
 * CreateAssessmentDetail. Every failing case is a Warning, and no Error level is produced here.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.Urls
{
    internal sealed class UrlChecker : UrlIssueCheckerBase
    {
        /// <summary>
        /// Strict upper bound: a 75-character address passes and a 76-character one is too long.
        /// The same value is reported in the detail as the maximum length.
        /// </summary>
        private const int _recommendedMaxLength = 75;

        /// <inheritdoc />
        public override string CheckType { get; } = UrlConstants.CheckType;

        /// <inheritdoc />
        public override ImpactWeight ImpactWeight { get; } = ImpactWeight.Minor;

        /// <inheritdoc />
        public override Task<AssessmentResult> CheckAsync(
            GeneralSeoPageAssessmentContext context,
            int totalMaxScore,
            double normalizedPercentage)
        {
            var url = context.PublicUrl;

            var isTooLong = url.Length > _recommendedMaxLength;
            var hasUnderscore = url.Contains('_');

            // Both faults together get the combined HasIssue key and two details; an 80-character
            // address with '_' yields tooLong (length 80, maxLength 75) plus hasUnderscore (length
            // 80).
            if (isTooLong && hasUnderscore)
            {
                var tooLongDetail = CreateAssessmentDetail(UrlConstants.Localization.TooLong, url, _recommendedMaxLength);
                var hasUnderscoreDetail = CreateAssessmentDetail(UrlConstants.Localization.HasUnderscore, url);

                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    UrlConstants.Localization.HasIssue,
                    totalMaxScore,
                    normalizedPercentage,
                    assessmentDetails: [tooLongDetail, hasUnderscoreDetail]);
            }
            else if (isTooLong)
            {
                var tooLongDetail = CreateAssessmentDetail(UrlConstants.Localization.TooLong, url, _recommendedMaxLength);
                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    UrlConstants.Localization.TooLong,
                    totalMaxScore,
                    normalizedPercentage,
                    assessmentDetails: [tooLongDetail]);
            }
            else if (hasUnderscore)
            {
                var hasUnderscoreDetail = CreateAssessmentDetail(UrlConstants.Localization.HasUnderscore, url);
                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    UrlConstants.Localization.HasUnderscore,
                    totalMaxScore,
                    normalizedPercentage,
                    assessmentDetails: [hasUnderscoreDetail]);
            }

            // Reached only when neither test fails; no details are attached.
            return CreateAssessmentResultTask(
                AssessmentSeverity.Pass,
                UrlConstants.Localization.Valid,
                totalMaxScore,
                normalizedPercentage);
        }
    }
}

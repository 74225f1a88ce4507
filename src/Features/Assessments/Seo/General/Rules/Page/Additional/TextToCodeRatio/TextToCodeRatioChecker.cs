/*
 * Scores how much of the page's HTML, counted in UTF-8 bytes, is visible text. Under 5 percent is
 * an Error, under 10 a Warning, and anything else a Pass. The detail on a failing page carries the
 * ratio and the threshold it fell under, built by the base class helper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.TextToCodeRatio
{
    [ServiceConfiguration(typeof(IGeneralPageSeoIssueChecker))]
    internal class TextToCodeRatioChecker : TextToCodeRatioPageIssueCheckerBase
    {
        private const int _criticalTextToCodeRatioPercentageThreshold = 5;
        private const int _lowTextToCodeRatioPercentageThreshold = 10;
        
        public static Guid IdValue = new("2d7d9c9b-2064-4a8c-a2b3-f89913536486");

        public override Guid Id => IdValue;
        public override string CheckType => string.Empty;
        public override ImpactWeight ImpactWeight => ImpactWeight.Low;

        public override AssessmentPriority Priority => AssessmentPriority.Low;

        public override AssessmentScope Scope => AssessmentScope.Public;

        public override Task<AssessmentResult?> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
        {
            // Blank HTML gives no result. This also keeps htmlSize above zero for the division
            // below.
            if (string.IsNullOrWhiteSpace(context.Html))
            {
                return Task.FromResult<AssessmentResult?>(null);
            }

            // A null extraction counts as no text, which gives a ratio of 0.
            var textOnlyContent = HtmlDocumentHelpers.ExtractContentText(context.Html, true) ?? "";
            
            // htmlSize is a double so the division is done in floating point; integer division
            // would give 0 for any page with less text than markup. The cast then truncates: 1,500
            // text bytes in 20,000 HTML bytes is 7.5, stored as 7. That is below 10 but not below
            // 5, so the result is a "low" Warning.
            double htmlSize = Encoding.UTF8.GetByteCount(context.Html);
            var textSize = Encoding.UTF8.GetByteCount(textOnlyContent);
        
            var ratio = (int)(textSize / htmlSize * 100.0);
            
            Dictionary<string, object?> extraInfo = new()
            {
                ["ratio"] = ratio
            };
        
            // The critical test must come first, because every ratio under 5 is also under 10.
            if (ratio < _criticalTextToCodeRatioPercentageThreshold)
            {
                var details = CreateAssessmentDetails(context, "critical", ratio, _criticalTextToCodeRatioPercentageThreshold);
                
                return CreateAssessmentResultTask(AssessmentSeverity.Error,
                    "critical",
                    totalMaxScore,
                    normalizedPercentage,
                    extraInfo,
                    details
                );
            }
        
            if (ratio < _lowTextToCodeRatioPercentageThreshold)
            {
                var details = CreateAssessmentDetails(context, "low", ratio, _lowTextToCodeRatioPercentageThreshold);
                
                return CreateAssessmentResultTask(AssessmentSeverity.Warning,
                    "low",
                    totalMaxScore,
                    normalizedPercentage,
                    extraInfo,
                    details
                    );
            }
            
            return CreateAssessmentResultTask(AssessmentSeverity.Pass,
                "healthy",
                totalMaxScore,
                normalizedPercentage,
                extraInfo
            );
        }
    }
}

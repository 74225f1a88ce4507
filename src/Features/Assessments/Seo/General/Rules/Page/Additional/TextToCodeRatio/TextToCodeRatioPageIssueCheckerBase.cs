/*
 * Base for text-to-code-ratio checkers, giving them the "textToCodeRatio" subject and a helper
 * that builds ratio details.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.TextToCodeRatio
{
    internal abstract class TextToCodeRatioPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
    {
        public override string Subject => "textToCodeRatio";
        
        /// <summary>
        /// Puts the ratio and the threshold it was compared against into one detail's extra info,
        /// keyed "ratio" and "threshold", under the given localization key.
        /// </summary>
        protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(GeneralPageSeoAssessmentContext context, string localizationKey, int ratio, int threshold)
        {
            Dictionary<string, object?> extraInfo = new()
            {
                ["ratio"] = ratio,
                ["threshold"] = threshold
            };
            return CreateAssessmentDetails(localizationKey, messageData: extraInfo);
        }
    }
}

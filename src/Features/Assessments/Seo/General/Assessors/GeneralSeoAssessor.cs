using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Assessors
{
    /// <summary>
    /// The SEO page assessor.
    /// </summary>
    /// <seealso cref="PageAssessorBase{TRule, TContext}" />
    /// <seealso cref="IGeneralSeoAssessor" />
    internal class GeneralSeoAssessor : PageAssessorBase<IGeneralSeoAssessmentRule, GeneralSeoPageAssessmentContext>, IGeneralSeoAssessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSeoAssessor"/> class.
        /// </summary>
        /// <param name="assessmentRules">The assessment rules.</param>
        public GeneralSeoAssessor(IEnumerable<IGeneralSeoAssessmentRule> assessmentRules) : base(assessmentRules)
        {
        }
    }
}

/*
 * Registers the Open Graph existence rule in the additional category with moderate impact, fed by
 * the injected issue checkers. Its subject, check type and success key are the literals openGraph,
 * existence and valid, which are the same values that OpenGraphIssueCheckerBase and
 * OpenGraphMissingOrEmptyChecker use.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.OpenGraphs.Existence
{
    internal class OpenGraphExistenceAssessmentRule : GeneralSeoAssessmentRuleBase
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenGraphExistenceAssessmentRule"/> class.
        /// </summary>
        /// <param name="issueCheckers">The issue checkers.</param>
        public OpenGraphExistenceAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers) : base(issueCheckers)
        {
        }

        /// <inheritdoc />
        public override string Category => "additional";

        /// <inheritdoc />
        public override string Subject => "openGraph";

        /// <inheritdoc />
        public override HashSet<string> CheckTypes => ["existence"];

        /// <inheritdoc />
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

        /// <inheritdoc />
        public override string SuccessLocalizationKey => "valid";
    }
}

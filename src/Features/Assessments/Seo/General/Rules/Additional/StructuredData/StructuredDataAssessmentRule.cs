using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.StructuredData
{
    /// <summary>
    /// The SEO assessment rule for structured data checks.
    /// </summary>
    internal class StructuredDataAssessmentRule : GeneralSeoAssessmentRuleBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StructuredDataAssessmentRule"/> class.
        /// </summary>
        /// <param name="issueCheckers">The issue checkers.</param>
        public StructuredDataAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers) : base(issueCheckers)
        {
        }

        /// <inheritdoc />
        public override string Category => "additional";

        /// <inheritdoc />
        public override string Subject => StructuredDataConstants.Subject;

        /// <inheritdoc />
        public override HashSet<string> CheckTypes => [
            StructuredDataConstants.Existence.CheckType, 
            StructuredDataConstants.Validation.CheckType];


        /// <inheritdoc />
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

        /// <inheritdoc />
        public override string SuccessLocalizationKey => StructuredDataConstants.Localization.Valid;
    }
}

using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.Urls
{
    /// <summary>
    /// The SEO assessment rule for URL checks.
    /// </summary>
    internal class UrlAssessmentRule : GeneralSeoAssessmentRuleBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UrlAssessmentRule"/> class.
        /// </summary>
        /// <param name="issueCheckers">The issue checkers.</param>
        public UrlAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers) : base(issueCheckers)
        {
        }

        /// <inheritdoc />
        public override string Category => "additional";

        /// <inheritdoc />
        public override string Subject => UrlConstants.Subject;

        /// <inheritdoc />
        public override HashSet<string> CheckTypes => [UrlConstants.CheckType];

        /// <inheritdoc />
        public override ImpactWeight ImpactWeight => ImpactWeight.Minor;

        /// <inheritdoc />
        public override string SuccessLocalizationKey => UrlConstants.Localization.Valid;
    }
}

/*
 * Registers the singleton structured-data rule in the additional SEO category with moderate
 * impact, and passes all registered issue checkers to its base class. Its subject, check types and
 * success key all come from StructuredDataConstants, so they stay in step with the existence and
 * validation checkers.
 */
using System;
using System.Collections.Generic;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData
{
    [ServiceConfiguration(typeof(IGeneralPageSeoAssessmentRule), Lifetime = ServiceInstanceScope.Singleton)]
    [ConfigurationClass(AssessmentType.Seo)]
    internal class StructuredDataPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
    {
        public static Guid IdValue = new("26cedf1a-69c2-4d39-8179-f6972b6edabc");
        public const string IdRaw = "26cedf1a-69c2-4d39-8179-f6972b6edabc";

        public StructuredDataPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
            : base(issueCheckers)
        {
        }

        public override Guid Id => IdValue;

        public override AssessmentCategory Category => AssessmentCategory.SeoAdditional;

        public override string Subject => StructuredDataConstants.Subject;

        /// <summary>
        /// Names both the existence and the validation check types, which are the CheckType values
        /// of the two structured-data checkers. A new set is built on every read.
        /// </summary>
        public override HashSet<string> CheckTypes => [StructuredDataConstants.Existence.CheckType, StructuredDataConstants.Validation.CheckType];
        
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

        public override AssessmentType AssessmentType => AssessmentType.Seo;
        
        public override string? SuccessLocalizationKey => StructuredDataConstants.Localization.Valid;
    }
}

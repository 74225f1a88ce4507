/*
 * Registers the singleton Open Graph existence rule in the additional SEO category with moderate
 * impact. It receives all registered issue checkers through its base class and adds only the
 * identity, category, subject, weight and "valid" success key.
 */
using System;
using System.Collections.Generic;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.OpenGraphs.Existence
{
    [ServiceConfiguration(typeof(IGeneralPageSeoAssessmentRule), Lifetime = ServiceInstanceScope.Singleton)]
    [ConfigurationClass(AssessmentType.Seo)]
    internal class OpenGraphExistencePageAssessmentRule : GeneralPageSeoAssessmentRuleBase
    {
        public static Guid IdValue = new("60a2eff2-24c1-4aff-913d-51d6c5f5261d");
        public const string IdRaw = "60a2eff2-24c1-4aff-913d-51d6c5f5261d";

        public OpenGraphExistencePageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
            : base(issueCheckers)
        {
        }

        public override Guid Id => IdValue;

        public override AssessmentCategory Category => AssessmentCategory.SeoAdditional;

        /// <summary>
        /// A literal string, kept the same as OpenGraphPageIssueCheckerBase's subject.
        /// </summary>
        public override string Subject => "openGraph";

        /// <summary>
        /// "existence" is the CheckType of OpenGraphMissingOrEmptyChecker. The set is built anew on
        /// each read.
        /// </summary>
        public override HashSet<string> CheckTypes => ["existence"];
        
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

        public override AssessmentType AssessmentType => AssessmentType.Seo;
        
        public override string? SuccessLocalizationKey => "valid";
    }
}

/*
 * Registers a singleton SEO assessment rule in the basic category whose subject is
 * "canonicalLink". Its constructor takes every registered general page issue checker and passes
 * them to the base class, and this class supplies only the identity, weight and success key that
 * the base reports with.
 */
using System;
using System.Collections.Generic;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.CanonicalLink
{
    [ServiceConfiguration(typeof(IGeneralPageSeoAssessmentRule), Lifetime = ServiceInstanceScope.Singleton)]
    [ConfigurationClass(AssessmentType.Seo)]
    internal class CanonicalLinkPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
    {
        /// <summary>
        /// IdValue and IdRaw hold the same GUID, one as a Guid and one as a constant string usable
        /// where only compile-time constants are allowed.
        /// </summary>
        public static Guid IdValue = new("b9571988-9030-4777-b9ea-09d58936fc5f");
        public const string IdRaw = "b9571988-9030-4777-b9ea-09d58936fc5f";

        // Define which check types this rule accepts
        public override HashSet<string> CheckTypes { get; } = [CheckTypeConstants.BasicSeo.SearchSnippet.Title.MissingOrEmpty.CheckType];

        public CanonicalLinkPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
            : base(issueCheckers)
        {
        }

        public override Guid Id => IdValue;

        public override AssessmentCategory Category => AssessmentCategory.SeoBasic;

        public override string Subject => "canonicalLink";
        
        public override ImpactWeight ImpactWeight => ImpactWeight.High;
        
        public override string? SuccessLocalizationKey => "valid";

        public override AssessmentType AssessmentType => AssessmentType.Seo;
    }
}

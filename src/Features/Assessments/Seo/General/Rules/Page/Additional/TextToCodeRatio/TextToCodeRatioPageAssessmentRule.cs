/*
 * Registers the singleton text-to-code-ratio rule in the additional SEO category with low impact.
 * Like the other page rules, it receives every registered issue checker and hands them to its base
 * class. This class supplies only the identity, category, subject, weight and success key.
 */
using System;
using System.Collections.Generic;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.TextToCodeRatio
{
    [ServiceConfiguration(typeof(IGeneralPageSeoAssessmentRule), Lifetime = ServiceInstanceScope.Singleton)]
    [ConfigurationClass(AssessmentType.Seo)]
    internal class TextToCodeRatioPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
    {
        public static Guid IdValue = new("ce689335-7e29-4115-a2e2-3a700014905b");
        public const string IdRaw = "ce689335-7e29-4115-a2e2-3a700014905b";
        
        // Define which check types this rule accepts
        public override HashSet<string> CheckTypes { get; } = [CheckTypeConstants.AdditionalSeo.TextToCodeRatio.CheckType];

        public TextToCodeRatioPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers)
            : base(issueCheckers)
        {
        }

        public override Guid Id => IdValue;

        public override AssessmentCategory Category => AssessmentCategory.SeoAdditional;

        /// <summary>
        /// Same subject string that TextToCodeRatioPageIssueCheckerBase gives its checkers.
        /// </summary>
        public override string Subject => "textToCodeRatio";
        
        public override ImpactWeight ImpactWeight => ImpactWeight.Low;
        
        public override AssessmentType AssessmentType => AssessmentType.Seo;
        
        /// <summary>
        /// Matches the "healthy" key that TextToCodeRatioChecker uses when the ratio passes.
        /// </summary>
        public override string? SuccessLocalizationKey => "healthy";
    }
}

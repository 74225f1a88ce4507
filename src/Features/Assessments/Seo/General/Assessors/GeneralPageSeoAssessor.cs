/*
 * Runs the general page SEO rules over a page assessment context. The injected rules go to the
 * base assessor, and AssessmentCategories lists the six SEO categories it reports on. The
 * assessment service calls AssessInParallelAsync on it for a total score and per-category results.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Assessors;

internal class GeneralPageSeoAssessor : AssessorBase<IGeneralPageSeoAssessmentRule, GeneralPageSeoAssessmentContext>, IGeneralPageSeoAssessor
{
    public override HashSet<AssessmentCategory> AssessmentCategories { get; } =
    [
        AssessmentCategory.SeoBasic,
        AssessmentCategory.SeoAdditional,
        AssessmentCategory.SeoLinks,
        AssessmentCategory.SeoReadability,
        AssessmentCategory.SeoContent,
        AssessmentCategory.SeoIndexing
    ];

    public GeneralPageSeoAssessor(IEnumerable<IGeneralPageSeoAssessmentRule> assessmentRules)
        : base(assessmentRules)
    {
    }
}

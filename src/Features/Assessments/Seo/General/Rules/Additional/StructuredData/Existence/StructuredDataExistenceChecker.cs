/*
 * Warns when the page has no JSON-LD script block and otherwise returns a null result, leaving the
 * scripts' content to the validation checker.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.StructuredData.Existence
{
    internal class StructuredDataExistenceChecker : StructuredDataCheckerBase
    {
        /// <inheritdoc />
        public override string CheckType { get; } = StructuredDataConstants.Existence.CheckType;

        /// <inheritdoc />
        public override int ExecutionOrder => StructuredDataConstants.Existence.ExecutionOrder.MissingCheck;

        /// <inheritdoc />
        public override ImpactWeight ImpactWeight { get; } = ImpactWeight.Moderate;

        /// <inheritdoc />
        public override Task<AssessmentResult> CheckAsync(
            GeneralSeoPageAssessmentContext context,
            int totalMaxScore,
            double normalizedPercentage)
        {
            var scripts = context.Document.DocumentNode.SelectManyNodes("//script[@type='application/ld+json']");

            // A null collection and an empty one both mean that no structured data was found.
            if (scripts == null || scripts.Count == 0)
            {
                // A missing block is only a Warning and carries no details or extra data.
                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning, 
                    StructuredDataConstants.Existence.Localization.Missing,
                    totalMaxScore: totalMaxScore,
                    normalizedPercentage: normalizedPercentage);
            }

            // Presence alone produces no result from this checker, not a Pass.
            return Task.FromResult<AssessmentResult>(null);
        }
    }
}

/*
 * Reports a Warning with the "missing" key when the page has no script typed application/ld+json,
 * and no result when at least one exists. What those scripts contain is left to
 * StructuredDataInvalidChecker. It uses the same XPath query as that checker, so both agree on
 * what counts as a JSON-LD script.
 */
using System;
using System.Threading.Tasks;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData.Existence
{
    [ServiceConfiguration(typeof(IGeneralPageSeoIssueChecker))]
    internal class StructuredDataExistenceChecker : StructuredDataPageIssueCheckerBase
    {
        public const string IdRaw = "d6915bcf-b35a-47c7-b231-a7d1d658341d";

        public static Guid IdValue = new(IdRaw);
        public override Guid Id => IdValue;
        
        public override string CheckType => StructuredDataConstants.Existence.CheckType;
        public override int ExecutionOrder => StructuredDataConstants.Existence.ExecutionOrder.MissingCheck;
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
        
        public override AssessmentPriority Priority => AssessmentPriority.Medium;

        public override Task<AssessmentResult?> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
        {
            var scriptsCollection = context.Document.DocumentNode.SelectManyNodes("//script[@type='application/ld+json']");
            // A null collection from SelectManyNodes is treated the same as an empty one.
            if (scriptsCollection is null || scriptsCollection.Count == 0)
            {
                return CreateAssessmentResultTask(AssessmentSeverity.Warning, StructuredDataConstants.Existence.Localization.Missing, totalMaxScore, normalizedPercentage);
            }
            
            // Because it returns null whenever scripts exist, this checker never reports a Pass.
            return Task.FromResult<AssessmentResult?>(null);
        }
    }
}

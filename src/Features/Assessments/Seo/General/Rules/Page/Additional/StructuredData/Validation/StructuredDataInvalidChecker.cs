/*
 * Parses the body of each JSON-LD script on the page and grades the page by how many fail to
 * parse: none is a Pass, one a Warning, more than one an Error. Only JSON syntax is checked, not
 * the structured-data vocabulary. A page with no such scripts gives no result here, because
 * StructuredDataExistenceChecker reports that case.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData.Validation
{
    [ServiceConfiguration(typeof(IGeneralPageSeoIssueChecker))]
    internal class StructuredDataInvalidChecker : StructuredDataPageIssueCheckerBase
    {
        public const string IdRaw = "dff65ae5-1cd3-44ff-86c8-46ecb399da1b";

        public static Guid IdValue = new(IdRaw);
        public override Guid Id => IdValue;
        
        public override string CheckType => StructuredDataConstants.Validation.CheckType;
        public override int ExecutionOrder => StructuredDataConstants.Validation.ExecutionOrder.ValidCheck;
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
        
        public override AssessmentPriority Priority => AssessmentPriority.Medium;

        public override Task<AssessmentResult?> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
        {
            // The XPath compares the type attribute exactly, so only scripts typed exactly
            // application/ld+json are selected.
            var scriptsCollection = context.Document.DocumentNode.SelectManyNodes("//script[@type='application/ld+json']");
            // A null node collection and an empty one both mean the page has no JSON-LD scripts.
            if (scriptsCollection is null || scriptsCollection.Count == 0)
            {
                return Task.FromResult<AssessmentResult?>(null);
            }

            var invalidJsonLdCount = GetInvalidJsonLdCount(scriptsCollection);
            
            var severity = GetSeverity(invalidJsonLdCount);
            
            var extraInfo = new Dictionary<string, object?>
            {
                ["invalidScriptCount"] = invalidJsonLdCount.ToString()
            };
            
            return CreateAssessmentResultTask(severity, StructuredDataConstants.Validation.Localization.Invalid, totalMaxScore, normalizedPercentage, extraInfo);
        }

        private static int GetInvalidJsonLdCount(HtmlNodeCollection scripts)
        {
            var invalidJsonLdCount = 0;
            foreach (var script in scripts)
            {
                // Blank script bodies are skipped and count as neither valid nor invalid. For
                // example, the scripts "{", an empty one and "{}" give one invalid, which is a
                // Warning.
                var jsonLd = script.InnerText?.Trim();
                if (string.IsNullOrWhiteSpace(jsonLd))
                {
                    continue;
                }
                
                if (IsValidJson(jsonLd))
                {
                    continue;
                }

                invalidJsonLdCount++;
            }

            return invalidJsonLdCount;
        }

        private static bool IsValidJson(string json)
        {
            try
            {
                // The parsed document is disposed at once, since only whether parsing succeeds
                // matters. Only JsonException is caught, so any other exception propagates.
                using var _ = JsonDocument.Parse(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static AssessmentSeverity GetSeverity(int invalidJsonLdCount)
            => invalidJsonLdCount switch
            {
                > 1 => AssessmentSeverity.Error,
                1 => AssessmentSeverity.Warning,
                _ => AssessmentSeverity.Pass
            };
    }
}

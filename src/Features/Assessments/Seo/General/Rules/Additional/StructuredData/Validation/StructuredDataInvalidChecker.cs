/*
 * Counts the JSON-LD script blocks on the page whose body does not parse as JSON, and turns that
 * count into a severity: none is a pass, one is a warning, and two or more are an error. Pages
 * with no such scripts get a null result; the missing case is what the existence checker reports.
 * Only JSON syntax is tested, not the schema content inside it.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.StructuredData.Validation
{
    internal class StructuredDataInvalidChecker : StructuredDataCheckerBase
    {
        /// <inheritdoc />
        public override string CheckType { get; } = StructuredDataConstants.Validation.CheckType;

        /// <inheritdoc />
        public override int ExecutionOrder => StructuredDataConstants.Validation.ExecutionOrder.ValidCheck;

        /// <inheritdoc />
        public override ImpactWeight ImpactWeight { get; } = ImpactWeight.Moderate;

        /// <inheritdoc />
        public override Task<AssessmentResult> CheckAsync(
            GeneralSeoPageAssessmentContext context,
            int totalMaxScore,
            double normalizedPercentage)
        {
            var scripts = context.Document.DocumentNode.SelectManyNodes("//script[@type='application/ld+json']");

            // A null or empty collection yields a null result here rather than a pass or a
            // failure.
            if (scripts == null || scripts.Count == 0)
            {
                return Task.FromResult<AssessmentResult>(null);
            }

            var invalidJsonLdCount = GetInvalidJsonLdCount(scripts);

            var assessmentSeverity = GetSeverity(invalidJsonLdCount);

            // The count is passed as a string under invalidScriptCount.
            var additionalData = new Dictionary<string, object>
            {
                { "invalidScriptCount", invalidJsonLdCount.ToString() }
            };

            return CreateAssessmentResultTask(
               assessmentSeverity,
               localizationKey: StructuredDataConstants.Validation.Localization.Invalid,
               totalMaxScore: totalMaxScore,
               normalizedPercentage: normalizedPercentage,
               additionalData: additionalData);
        }

        private static int GetInvalidJsonLdCount(HtmlNodeCollection scripts)
        {
            var invalidCount = 0;
            foreach (var script in scripts)
            {
                // Empty or whitespace-only bodies are skipped and count as neither valid nor
                // invalid. For example, three scripts with one blank, one malformed and one
                // well-formed give a count of 1 and a Warning.
                var jsonLd = script.InnerText?.Trim();
                if (string.IsNullOrWhiteSpace(jsonLd))
                {
                    continue; // Skip empty scripts
                }

                if (!IsValidJson(jsonLd))
                {
                    invalidCount++;
                }
            }

            return invalidCount;
        }


        private static bool IsValidJson(string json)
        {
            try
            {
                // Parse throws JsonException on malformed input such as an unclosed brace; the
                // document is disposed at once because only success matters.
                using var document = JsonDocument.Parse(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// The count is never negative, so the &lt;= 0 arm only ever sees 0.
        /// </summary>
        private static AssessmentSeverity GetSeverity(int invalidJsonLdCount) => invalidJsonLdCount switch
        {
            <= 0 => AssessmentSeverity.Pass,
            1 => AssessmentSeverity.Warning,
            _ => AssessmentSeverity.Error
        };
    }
}

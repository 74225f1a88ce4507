/*
 * Reports which Open Graph meta tags a page lacks, split into a baseline set of four and a
 * recommended set of five. Each set is checked on its own against the page's og: meta tags, and a
 * tag counts as missing when it is absent or its content is blank. Which sets have gaps decides
 * the localization key and the details attached. Every failing case is a Warning, full coverage
 * passes, and the total missing count is attached in all four outcomes.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.OpenGraphs.Existence
{
    internal class OpenGraphMissingOrEmptyChecker : OpenGraphIssueCheckerBase
    {


        /// <summary>
        /// Tags reported under missingBaseline when absent or blank.
        /// </summary>
        private readonly HashSet<string> _baselineOpenGraphTags = [
            "og:title",
            "og:image",
            "og:url",
            "og:type"
        ];

        /// <summary>
        /// Tags reported under missingRecommended; a page missing only these still gets a Warning,
        /// the same severity as baseline gaps.
        /// </summary>
        private readonly HashSet<string> _recommendedOpenGraphTags = [
            "og:description",
            "og:site_name",
            "og:locale",
            "og:image:width",
            "og:image:height"
        ];


        /// <inheritdoc />
        public override string CheckType { get; } = "existence";

        /// <inheritdoc />
        public override int ExecutionOrder => 10;

        /// <inheritdoc />
        public override ImpactWeight ImpactWeight { get; } = ImpactWeight.Moderate;

        /// <inheritdoc />
        public override Task<AssessmentResult> CheckAsync(
            GeneralSeoPageAssessmentContext context,
            int totalMaxScore,
            double normalizedPercentage)
        {
            var missingBaselineTags = GetMissingBaselineTags(context.Document);
            var missingRecommendedTags = GetMissingRecommendedTags(context.Document);

            var missingBaselineTagsCount = missingBaselineTags.Count;
            var isMissingBaselineTags = missingBaselineTagsCount > 0;

            var missingRecommendedTagsCount = missingRecommendedTags.Count;
            var isMissingRecommendedTags = missingRecommendedTagsCount > 0;

            // The count sums both sets and is stored as an int; a page missing og:image and
            // og:locale gives 2.
            var additionalData = new Dictionary<string, object>
            {
                { "count", missingBaselineTagsCount + missingRecommendedTagsCount }
            };

            // When both sets have gaps, the combined missing key is used with one detail per set.
            // A page with only og:title, og:url and og:type filled gets a baseline detail for
            // og:image and a recommended detail listing all five recommended tags.
            if (isMissingBaselineTags && isMissingRecommendedTags)
            {
                var missingBaselineTagsDetail = CreateBaselineAssessmentDetail(missingBaselineTags);
                var missingRecommendedTagsDetail = CreateRecommendedAssessmentDetail(missingRecommendedTags);

                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    localizationKey: "missing",
                    totalMaxScore: totalMaxScore,
                    normalizedPercentage: normalizedPercentage,
                    additionalData: additionalData,
                    assessmentDetails: [missingBaselineTagsDetail, missingRecommendedTagsDetail]);
            }
            else if (isMissingBaselineTags)
            {
                var missingBaselineTagsDetail = CreateBaselineAssessmentDetail(missingBaselineTags);
                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    localizationKey: "missingBaseline",
                    totalMaxScore: totalMaxScore,
                    normalizedPercentage: normalizedPercentage,
                    additionalData: additionalData,
                    assessmentDetails: [missingBaselineTagsDetail]);
            }
            else if (isMissingRecommendedTags)
            {
                var missingRecommendedTagsDetail = CreateRecommendedAssessmentDetail(missingRecommendedTags);
                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    localizationKey: "missingRecommended",
                    totalMaxScore: totalMaxScore,
                    normalizedPercentage: normalizedPercentage,
                    additionalData: additionalData,
                    assessmentDetails: [missingRecommendedTagsDetail]);
            }

            // Reached only when both sets are complete, so the count here is 0.
            return CreateAssessmentResultTask(
                AssessmentSeverity.Pass,
                localizationKey: "valid",
                totalMaxScore: totalMaxScore,
                normalizedPercentage: normalizedPercentage,
                additionalData: additionalData);
        }

        private AssessmentDetail CreateBaselineAssessmentDetail(ICollection<string> tags)
        {
            return CreateAssessmentDetail(
                "missingBaseline",
                tags: tags);

        }
        private AssessmentDetail CreateRecommendedAssessmentDetail(ICollection<string> tags)
        {
            return CreateAssessmentDetail(
                "missingRecommended",
                tags: tags);

        }

        /// <summary>
        /// The detail data holds the number of tags and a comma-separated list in the collection's
        /// enumeration order, for example count 2 with "og:image, og:type".
        /// </summary>
        private AssessmentDetail CreateAssessmentDetail(string localizationKey, ICollection<string> tags)
        {
            var additionalData = new Dictionary<string, object>
            {
                { "count", tags.Count },
                { "tags", string.Join(", ", tags).Trim() }
            };

            return CreateAssessmentDetail(
                localizationKey,
                additionalData: additionalData);
        }

        private ICollection<string> GetMissingBaselineTags(HtmlDocument document)
        {
            return GetMissingTags(document, _baselineOpenGraphTags);
        }

        private ICollection<string> GetMissingRecommendedTags(HtmlDocument document)
        {
            return GetMissingTags(document, _recommendedOpenGraphTags);
        }

        private static ICollection<string> GetMissingTags(HtmlDocument document, HashSet<string> tags)
        {
            // Without a document or root node, every tag in the set is treated as missing, and the
            // set passed in is returned itself rather than a copy.
            if (document?.DocumentNode is null)
            {
                return tags;
            }

            // Only meta elements whose property attribute begins with og: are considered; tags
            // declared with a name attribute instead are not matched.
            var metaNodes = document.DocumentNode.SelectManyNodes("//meta[starts-with(@property, 'og:')]");

            // Properties are grouped case-insensitively and only the first node's content is kept.
            // With two og:title tags whose first content is blank, the title still counts as
            // missing. A null node collection becomes an empty dictionary, so every tag is then
            // missing.
            var ogTags = metaNodes?
                .GroupBy(n => n.GetAttributeValue("property", string.Empty), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().GetAttributeValue("content", string.Empty), StringComparer.OrdinalIgnoreCase)
                          ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            return [.. tags.Where(tag => !HasValidContent(ogTags, tag))];
        }

        private static bool HasValidContent(Dictionary<string, string> tags, string property)
        {
            // Whitespace-only content fails in the same way as an absent tag.
            return tags.TryGetValue(property, out var content) && !string.IsNullOrWhiteSpace(content);
        }

    }
}

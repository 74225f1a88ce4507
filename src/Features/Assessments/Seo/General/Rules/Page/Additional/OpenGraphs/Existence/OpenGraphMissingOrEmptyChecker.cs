/*
 * Checks a page's Open Graph meta tags against two fixed lists, a baseline set and a recommended
 * set, and reports which tags are absent or have blank content. CheckAsync asks GetMissingTags
 * about each list, then picks one of four outcomes depending on which lists have gaps. It attaches
 * one detail per list with gaps, giving that list's count and its tags joined with commas. Every
 * gap is a Warning, never an Error, and a page with every tag filled is a Pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using HtmlAgilityPack;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.OpenGraphs;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.OpenGraphs.Existence
{
    [ServiceConfiguration(typeof(IGeneralPageSeoIssueChecker))]
    internal class OpenGraphMissingOrEmptyChecker : OpenGraphPageIssueCheckerBase
    {
        public static Guid IdValue = new("4317eb07-d3e4-4a4f-bab4-d5179bb8dd29");
        public const string IdRaw = "4317eb07-d3e4-4a4f-bab4-d5179bb8dd29";
        public override Guid Id => IdValue;
        public override string CheckType => "existence";
        public override int ExecutionOrder => OpenGraphConstants.Existence.ExecutionOrder.MissingRequiredTags;
        public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
        
        public override AssessmentPriority Priority => AssessmentPriority.Medium;

        /// <summary>
        /// Tags whose absence produces the "missingBaseline" detail. They are matched
        /// case-insensitively against the page's meta properties.
        /// </summary>
        private readonly HashSet<string> _baselineOpenGraphTags = 
        [
            "og:title",
            "og:image",
            "og:url",
            "og:type"
        ];

        /// <summary>
        /// Tags whose absence produces the "missingRecommended" detail, including the two image
        /// size tags.
        /// </summary>
        private readonly HashSet<string> _recommendedOpenGraphTags = 
        [
            "og:description",
            "og:site_name",
            "og:locale",
            "og:image:width",
            "og:image:height",
        ];

        public override Task<AssessmentResult?> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
        {
            var missingBaselineTags = GetMissingBaselineTags(context.Document);
            var missingRecommendedTags = GetMissingRecommendedTags(context.Document);

            var missingBaselineTagsCount = missingBaselineTags.Count;
            var isMissingAnyBaselineTags = missingBaselineTagsCount > 0;

            var missingRecommendedTagsCount = missingRecommendedTags.Count;
            var isMissingAnyRecommendedTags = missingRecommendedTagsCount > 0;

            // count adds the two lists together, so it is the total number of missing tags across
            // both details.
            Dictionary<string, object?> extraInfo = new()
            {
                ["count"] = missingBaselineTagsCount + missingRecommendedTagsCount,
            };

            // Example: a page with only og:title and og:url filled misses og:image and og:type
            // from the baseline and all five recommended tags. count is then 7, and the result
            // uses "missing" with both details, baseline first.
            if (isMissingAnyBaselineTags && isMissingAnyRecommendedTags)
            {
                var baselineMissingOpenGraphTagsAssessmentDetail = CreateBaselineAssessmentDetail(missingBaselineTags);
                var recommendedMissingOpenGraphTagsAssessmentDetail = CreateRecommendedAssessmentDetail(missingRecommendedTags);

                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    "missing",
                    totalMaxScore,
                    normalizedPercentage,
                    extraInfo,
                    [baselineMissingOpenGraphTagsAssessmentDetail, recommendedMissingOpenGraphTagsAssessmentDetail]);
            }
            
            // From here on only one list has gaps, so a single detail is attached.
            if (isMissingAnyBaselineTags)
            {
                var baselineMissingOpenGraphTagsAssessmentDetail = CreateBaselineAssessmentDetail(missingBaselineTags);

                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    "missingBaseline",
                    totalMaxScore,
                    normalizedPercentage,
                    extraInfo,
                    [baselineMissingOpenGraphTagsAssessmentDetail]);
            }
            
            if (isMissingAnyRecommendedTags)
            {
                var recommendedMissingOpenGraphTagsAssessmentDetail = CreateRecommendedAssessmentDetail(missingRecommendedTags);

                return CreateAssessmentResultTask(
                    AssessmentSeverity.Warning,
                    "missingRecommended",
                    totalMaxScore,
                    normalizedPercentage,
                    extraInfo,
                    [recommendedMissingOpenGraphTagsAssessmentDetail]);
            }

            return CreateAssessmentResultTask(
                AssessmentSeverity.Pass,
                "valid",
                totalMaxScore,
                normalizedPercentage,
                extraInfo);
        }
        
        private AssessmentDetail CreateBaselineAssessmentDetail(ICollection<string> tags)
            => CreateAssessmentDetail("missingBaseline", tags);
        
        private AssessmentDetail CreateRecommendedAssessmentDetail(ICollection<string> tags)
            => CreateAssessmentDetail("missingRecommended", tags);

        /// <summary>
        /// Puts the tag count and the tags joined with ", " into the detail's extra info. The join
        /// follows the set's enumeration order.
        /// </summary>
        private AssessmentDetail CreateAssessmentDetail(string localizationKey, ICollection<string> tags)
        {
            Dictionary<string, object?> extraInfo = new()
            {
                ["count"] = tags.Count,
                ["tags"] = string.Join(", ", tags).Trim()
            };
            
            return CreateAssessmentDetail(localizationKey, 
                additionalData: extraInfo);
        }

        private ICollection<string> GetMissingBaselineTags(HtmlDocument document)
            => GetMissingTags(document, _baselineOpenGraphTags);
        
        private ICollection<string> GetMissingRecommendedTags(HtmlDocument document)
            => GetMissingTags(document, _recommendedOpenGraphTags);
        
        /// <summary>
        /// A null document or document node returns the whole input set, meaning every tag is
        /// missing. This hands out the field itself, so callers must not modify the result.
        /// </summary>
        private static ICollection<string> GetMissingTags(HtmlDocument document, HashSet<string> tags)
        {
            if (document?.DocumentNode is null)
            {
                return tags;
            }
        
            // XPath starts-with is case-sensitive, so only property attributes that begin with
            // lowercase og: are collected. Duplicates are grouped case-insensitively and the first
            // tag's content wins, so an empty first og:title followed by a filled one still counts
            // as missing. A null node collection falls back to an empty dictionary.
            var ogTags = document.DocumentNode.SelectManyNodes("//meta[starts-with(@property, 'og:')]")?
                .GroupBy(n => n.GetAttributeValue("property", string.Empty), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().GetAttributeValue("content", string.Empty), StringComparer.OrdinalIgnoreCase)
                             ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            return tags.Where(tag => !HasValidContent(ogTags, tag)).ToList();
        }

        private static bool HasValidContent(Dictionary<string, string> tags, string property)
        {
            // A tag counts as present only when it exists and its content is not blank.
            return tags.TryGetValue(property, out var content) && !string.IsNullOrWhiteSpace(content);
        }
    }
}

/*
 * Shared base for meta description checkers. It sets the subject and builds details that point at
 * the meta description property. It also resolves the length thresholds and the matching criterion
 * from the configured meta description criteria.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions;

/// <summary>
/// Base class for meta description issue checkers.
/// </summary>
internal abstract class MetaDescriptionPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => "metaDescription";

    /// <summary>
    /// Creates assessment details with the meta description property path.
    /// </summary>
    protected IEnumerable<AssessmentDetail> CreateAssessmentDetails(
        IPageAssessmentContext context,
        string localizationKey,
        Dictionary<string, object>? messageData = null)
    {
        // The path may be null and is passed on as it is.
        string? targetPropertyPath = GetTargetPropertyPath(context.Content, ContentIssueType.MetaDescription);

        return CreateAssessmentDetails(localizationKey, targetPropertyPath, messageData: messageData);
    }

    /// <summary>
    /// Gets the min and max length thresholds from the Range criterion and the matching criterion for the given length.
    /// </summary>
    protected static (int Min, int Max, LengthCriterion? MatchingCriterion) GetLengthCriteria(
        DorvatixOptions options,
        int length)
    {
        // Fallback min and max, reported only for display when no Range criterion sets them.
        int min = MetaDescriptionConstants.RecommendationMinLength;
        int max = MetaDescriptionConstants.RecommendationMaxLength;
        LengthCriterion? matchingCriterion = null;

        // The scan runs in configured order. The first criterion whose Matches accepts the length
        // is kept, and later matches are ignored.
        foreach (LengthCriterion criterion in options.AiAssistantOptions.MetaDescription.LengthCriteria)
        {
            if ((LengthConditionType)criterion.LengthType is LengthConditionType.Range)
            {
                if (criterion.Min.HasValue)
                {
                    min = criterion.Min.Value;
                }
                if (criterion.Max.HasValue)
                {
                    max = criterion.Max.Value;
                }

                // After a match, the next Range criterion still updates min and max before the
                // scan stops. Range entries further on are never read.
                if (matchingCriterion is not null)
                {
                    break;
                }
            }

            // A Range criterion can itself be the match. Callers then treat the length as within
            // limits.
            if (matchingCriterion is null && criterion.Matches(length))
            {
                matchingCriterion = criterion;
            }
        }

        return (min, max, matchingCriterion);
    }
}

/*
 * Grades how many internal links a page has. None is an error, fewer than five is a warning, a
 * hundred or more is an error, and anything in between passes. Every result except the no-links
 * one carries the count in its data, and the too-few result also repeats the count in a detail.
 * The check runs at order 10, ahead of the broken link check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal.Count;

internal sealed class InternalLinkCountChecker : InternalLinkPageIssueCheckerBase
{
    public const string IdRaw = "ebb9544e-5616-4920-a027-325120da322d";
    /// <summary>
    /// The lower limit is strict: 4 links give a warning and 5 links pass.
    /// </summary>
    public const int MinNumberOfInternalLinks = 5;

    public static new Guid IdValue = new(IdRaw);
    public override Guid Id => IdValue;

    public override string CheckType => InternalLinkConstants.Count.CheckType;
    public override int ExecutionOrder => InternalLinkConstants.Count.ExecutionOrder;
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
    public override AssessmentPriority Priority => AssessmentPriority.Low;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore,
        double normalizedPercentage)
    {
        var links = context.ContentAssessmentLinks;

        // A missing link collection is treated the same as an empty one. Both are reported as an
        // error with their own noInternalLinks detail.
        if (links == null || links.InternalLinks.Count <= 0)
        {
            return CreateAssessmentResultTask(AssessmentSeverity.Error,
                InternalLinkConstants.Count.Localization.NoInternalLinks, totalMaxScore, normalizedPercentage,
                details: CreateAssessmentDetails(InternalLinkConstants.Count.Localization.NoInternalLinks));
        }

        var additionalData = new Dictionary<string, object>
        {
            { InternalLinkConstants.Count.AdditionalData.Count, links.InternalLinks.Count }
        };

        // Example: 3 links give tooFew with count 3 in both the result data and the detail, 50
        // links pass with count 50, and 120 links give tooMany.
        if (links.InternalLinks.Count < MinNumberOfInternalLinks)
        {
            return CreateAssessmentResultTask(AssessmentSeverity.Warning, InternalLinkConstants.Count.Localization.TooFew,
                totalMaxScore, normalizedPercentage,  additionalData,
                CreateAssessmentDetails(InternalLinkConstants.Count.Localization.TooFew,
                    messageData: new Dictionary<string, object>
                    {
                        { InternalLinkConstants.Count.AdditionalData.Count , links.InternalLinks.Count }
                    })
            );
        }
        
        // This line is reached only with at least five links, so the too-few and too-many ranges
        // cannot overlap.
        if (links.InternalLinks.Count >= InternalLinkConstants.Count.Threshold)
        {
            return CreateAssessmentResultTask(AssessmentSeverity.Error, InternalLinkConstants.Count.Localization.TooMany,
                totalMaxScore, normalizedPercentage,  additionalData);
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, InternalLinkConstants.Count.Localization.Valid,
            totalMaxScore, normalizedPercentage, additionalData);
    }
}

/*
 * Requests every internal link of the page through LinkStatusChecker and reports an error if any
 * link answers with a 4xx or 5xx status, putting the number of broken links in a detail.
 * Redirects, timeouts and unknown outcomes do not count as broken. Its FailedPreconditions entry
 * describes the count check's no-links error, and the check runs at order 20, after that check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal.Broken;

internal sealed class InternalLinkBrokenChecker : InternalLinkPageIssueCheckerBase
{
    public const string IdRaw = "6d3d75a8-9270-4978-b6b6-668c596ace10";

    public static new Guid IdValue = new(IdRaw);
    public override Guid Id => IdValue;
    public override string CheckType => InternalLinkConstants.Broken.CheckType;

    private readonly LinkStatusChecker _linkStatusChecker;

    public InternalLinkBrokenChecker(LinkStatusChecker linkStatusChecker)
    {
        _linkStatusChecker = linkStatusChecker;
    }

    public override int ExecutionOrder => InternalLinkConstants.Broken.ExecutionOrder;
    /// <summary>
    /// The list is built anew on each read, and its entry matches the count check's type, its Error
    /// severity and its noInternalLinks message.
    /// </summary>
    public override List<PreconditionResult> FailedPreconditions =>
    [
        new PreconditionResult
        {
            CheckType = InternalLinkConstants.Count.CheckType,
            Severity = AssessmentSeverity.Error,
            Message = BuildMessageKey(InternalLinkConstants.Count.Localization.NoInternalLinks)
        }
    ];

    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override AssessmentPriority Priority => AssessmentPriority.High;

    public override async Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore,
        double normalizedPercentage)
    {
        var links = context.ContentAssessmentLinks;

        if (links == null || links.InternalLinks.Count <= 0)
        {
            // With no links this returns null rather than a result; the count check reports that
            // case as an error.
            return null;
        }

        // All links are started together and awaited as a group, each through the GET path of
        // LinkStatusChecker. No cancellation token is passed, so each request ends only on a
        // response, a failure or the client's timeout.
        var result = await Task.WhenAll(links.InternalLinks.Select(link =>
            _linkStatusChecker.CheckAsync(link.Uri)));

        // Example: five links answering 200, 301, 404, 500 and a timeout give two broken links and
        // an error with count 2.
        var brokenLinks = result.Where(r => r.Status == LinkStatus.Broken).ToList();
        if (brokenLinks.Count > 0)
        {
            return CreateAssessmentResult(AssessmentSeverity.Error,
                InternalLinkConstants.Broken.Localization.Broken, totalMaxScore, normalizedPercentage,
                details: CreateAssessmentDetails(InternalLinkConstants.Broken.Localization.Broken, null, null,
                        new Dictionary<string, object>
                        {
                            { InternalLinkConstants.Broken.AdditionalData.AssessmentDetails.Count, brokenLinks.Count }
                        }));
        }
        
        return CreateAssessmentResult(AssessmentSeverity.Pass, InternalLinkConstants.Count.Localization.Valid,
            totalMaxScore, normalizedPercentage);
    }
}

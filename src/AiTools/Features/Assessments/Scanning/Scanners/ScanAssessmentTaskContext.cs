/*
 * Holds the state of one background scan task together with two signals: Completion, which
 * Complete resolves, and CancellationToken, which RequestStop cancels. The task body reads the
 * token to stop early, while other code can await Completion to learn when the task has finished.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

internal class ScanAssessmentTaskContext
{
    private readonly TaskCompletionSource<bool> _completionSource;
    private readonly CancellationTokenSource _stopSource;

    public ScanAssessmentTaskContext(
        Site site,
        Guid runId,
        SiteProfile siteProfile,
        AssessmentScanStatus scanSiteStatus,
        AssessmentType[] assessmentTypes)
    {
        // Continuations run asynchronously, so code awaiting Completion does not run inline on the
        // thread that calls Complete.
        _completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _stopSource = new CancellationTokenSource();
        Site = site;
        RunId = runId;
        SiteProfile = siteProfile;
        ScanSiteStatus = scanSiteStatus;
        AssessmentTypes = assessmentTypes;
        // Starts empty and holds one log id per check type.
        AssessmentLogIds = [];
    }

    public Site Site { get; }
    public Guid RunId { get; }
    public SiteProfile SiteProfile { get; }
    public AssessmentScanStatus ScanSiteStatus { get; }
    public AssessmentType[] AssessmentTypes { get; }
    public Dictionary<AssessmentType, Guid> AssessmentLogIds { get; }

    public Task Completion => _completionSource.Task;
    public CancellationToken CancellationToken => _stopSource.Token;

    public void Complete()
    {
        // TrySetResult makes repeated calls harmless, because only the first one resolves
        // Completion.
        _completionSource.TrySetResult(true);
    }

    public void RequestStop()
    {
        // Only signals the token; the task stops when its own code checks the token.
        _stopSource.Cancel();
    }
}

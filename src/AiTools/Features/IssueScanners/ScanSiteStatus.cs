/*
 * Holds the progress and outcome of a site scan and settles its final state only once.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public class ScanSiteStatus
{
    //True if a request to stop the process has been made, prevents cancellation value to be returned when stopping as the process ends
    private bool _isCancelled;

    public Guid? SiteId { get; set; }
    public bool IsRunning { get; set; }
    public int TotalMissing { get; set; }
    public int TotalScannedItems { get; set; }
    public IssueScanRunStatus? RunStatus { get; set; }
    public string ErrorMessage { get; set; }
    public DateTimeOffset? Started { get; set; }
    public DateTimeOffset? Completed { get; set; }

    internal void MarkRunning()
        => RunStatus = IssueScanRunStatus.Running;

    internal void MarkError(string message)
        => ErrorMessage ??= message;

    internal void MarkCancelled()
    {
        _isCancelled = true;

        MarkError("The scan was stopped.");
    }

    internal void Finish()
    {
        if (Completed is not null)
        {
            // Already finished
            return;
        }

        // Cancellation wins over an error: MarkError followed by MarkCancelled ends as Cancelled
        // and keeps the first message. Because Completed is set here, later calls return early.
        RunStatus = _isCancelled
            ? IssueScanRunStatus.Cancelled
            : (ErrorMessage is null ? IssueScanRunStatus.Completed : IssueScanRunStatus.Failed);
        Completed = DateTimeOffset.Now;
        IsRunning = false;
    }
}

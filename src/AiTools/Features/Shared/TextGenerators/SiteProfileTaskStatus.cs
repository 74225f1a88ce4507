/*
 * Counters and timing for a batch run. Reset begins a new run: it sets the total, zeroes the
 * success and failure counts, stamps the start time, and clears the end time and error messages.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

internal class SiteProfileTaskStatus
{
public int TotalItems { get; set; }
public int TotalUnprocessed { get; set; }
public int TotalFailed { get; set; }
public int TotalSucceeded { get; set; }
public DateTimeOffset? Started { get; set; }
public DateTimeOffset? Ended { get; set; }

/// <summary>
/// Gives whole seconds: 0 before the start, the time since the start while running, and start to
/// end once ended. The cast truncates, so 90.9 seconds reports 90.
/// </summary>
public long Duration => !Started.HasValue
? 0
: !Ended.HasValue
? (long)(DateTimeOffset.Now - Started.Value).TotalSeconds
: (long)(Ended.Value - Started.Value).TotalSeconds;

public List<string> ErrorMessages { get; } = [];

public void Reset(int totalItems)
{
TotalItems = totalItems;
TotalFailed = 0;
TotalSucceeded = 0;
Started = DateTimeOffset.Now;
Ended = null;
ErrorMessages.Clear();
}
}

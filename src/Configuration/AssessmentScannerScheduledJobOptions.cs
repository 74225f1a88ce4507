/*
 * Scanner job schedule settings: on by default, with a run-until time kept as a string and a
 * 30-second poll interval.
 */
namespace Dorvatix.CMS.AiAssistant.Configuration;

public class AssessmentScannerScheduledJobOptions
{
    public const string DefaultRunUntilTime = "06:00";

    public bool Enabled { get; set; } = true;
    public string RunUntilTime { get; set; } = DefaultRunUntilTime;
    public int PollIntervalSeconds { get; set; } = 30;
}

/*
 * Entity for one text-generation run log, stored in the table named below. It holds item counts
 * split into unprocessed, failed and succeeded, plus a message text, start time, duration,
 * optional status and log type, tied to a site profile.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class TextGenerationLog : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsTextGenerationLog";

    public int TotalItems { get; set; }
    public int TotalUnprocessed { get; set; }
    public int TotalFailed { get; set; }
    public int TotalSucceeded { get; set; }
    public string Text { get; set; }
    public DateTimeOffset Started { get; set; }
    public long Duration { get; set; }
    public int? Status { get; set; }
    public int LogType { get; set; }
    public Guid SiteProfileId { get; set; }
}

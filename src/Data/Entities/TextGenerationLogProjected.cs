/*
 * Read shape of a generation log that adds a site definition id and a language, which defaults to
 * empty rather than null. Counts and start time are nullable here, unlike in TextGenerationLog,
 * while Status is not.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class TextGenerationLogProjected
{
    public Guid SiteProfileId { get; set; }
    public Guid SiteDefinitionId { get; set; }
    public int? TotalItems { get; set; }
    public int? TotalUnprocessed { get; set; }
    public int? TotalFailed { get; set; }
    public int? TotalSucceeded { get; set; }
    public string Text { get; set; }
    public long Duration { get; set; }
    public int Status { get; set; }
    public DateTimeOffset? Started { get; set; }
    public int LogType { get; set; }
    public string Language { get; set; } = string.Empty;
}

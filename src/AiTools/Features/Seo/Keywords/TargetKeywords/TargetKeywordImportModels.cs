/*
 * Response and status shapes for the import endpoints. Each response type is a distinct class over
 * the same status payload. That payload reports the file, timing, state flags, steps, row counts,
 * a summary and the row being processed.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

public class StartTargetKeywordImportResponse : ResultDataResponse<TargetKeywordImportStatus>
{
}

public class GetTargetKeywordImportStatusResponse : ResultDataResponse<TargetKeywordImportStatus>
{
}

public class CancelTargetKeywordImportResponse : ResultDataResponse<TargetKeywordImportStatus>
{
}

public class GetExampleFileResponse : ResultDataResponse<TargetKeywordImportStatus>
{
}

public class TargetKeywordImportStatus
{
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// Both timestamps are nullable. Strings, the step list and the summary default to non-null
    /// empty values, so clients need not null-check them.
    /// </summary>
    public System.DateTimeOffset? StartedAt { get; set; }
    public System.DateTimeOffset? EndedAt { get; set; }
    public bool IsRunning { get; set; }
    public bool IsCompleted { get; set; }
    public bool IsFailed { get; set; }
    public bool IsCancelled { get; set; }
    public string CurrentStep { get; set; } = string.Empty;
    public List<string> Steps { get; set; } = new();
    public int ProcessedRows { get; set; }
    public int TotalRows { get; set; }
    public TargetKeywordImportSummary Summary { get; set; } = new();
    public TargetKeywordImportRow? ProcessingContent { get; set; }
    public string? ErrorMessage { get; set; }
}

/*
 * Requests and responses of IAssessmentScannerService, and the analyzer's scan-run records that
 * IAnalyzerScanRunClient reads and writes (api/ScanRun on the analyzer service).
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;

public class ScanAssessmentSiteRequest
{
    /// <summary>
    /// Null scans every internal site that accepts assessments.
    /// </summary>
    public Guid? SiteDefinitionId { get; set; }

    /// <summary>
    /// Blank scans every language.
    /// </summary>
    public string? Language { get; set; }

    public List<AssessmentType> AssessmentTypes { get; set; } = [];
}

/// <summary>
/// The scanner's StopAsync stops only queued or running contexts whose RunId equals the one it is
/// given and whose site profile is in its allowed set.
/// </summary>
public class StopAssessmentScanInput
{
    public Guid? RunId { get; set; }
    public Guid? SiteDefinitionId { get; set; }
    public string? Language { get; set; }
    public List<AssessmentType> AssessmentTypes { get; set; } = [];
}

public class ScanAssessmentModel
{
    public Guid Id { get; set; }
    public Guid? RunId { get; set; }
    public string ScanId { get; set; } = string.Empty;
    public Guid SiteDefinitionId { get; set; }
    public string SiteName { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public List<AssessmentType> AssessmentTypes { get; set; } = [];
    public DateTimeOffset? LastScanned { get; set; }
    public int TotalPages { get; set; }
    public int TotalItems { get; set; }
    public int TotalScannedItems { get; set; }
    public int TotalSuccess { get; set; }
    public int TotalSkipped { get; set; }
}

public class ScanAssessmentResponse : ListResponse<ScanAssessmentModel>
{
}

public class GetAssessmentScannerStatusesRequest
{
}

public class GetAssessmentScannerStatusesResponse : ListResponse<AssessmentScanStatus>
{
}

public class GetLatestAssessmentScansResponse : ListResponse<AnalyzerScanRun>
{
}

public class GetAssessmentScanErrorsRequest
{
    public Guid SiteProfileId { get; set; }
    /// <summary>
    /// Page numbers start at 1. HttpAnalyzerScanRunClient raises a PageNumber or PageSize below 1
    /// to 1 before asking the analyzer, so 0 and -3 both become 1.
    /// </summary>
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

/// <summary>
/// Carries the same paging fields as AnalyzerScanErrorPage, next to the inherited list of errors.
/// </summary>
public class GetAssessmentScanErrorsResponse : ListResponse<AnalyzerScanError>
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
}

/// <summary>
/// One scan run as the analyzer keeps it: started from an AssessmentScanStatus, finished with its
/// final counts.
/// </summary>
public class AnalyzerScanRun
{
    /// <summary>
    /// The analyzer assigns ScanId when the run is started; it then forms part of the finish and
    /// errors paths.
    /// </summary>
    public string ScanId { get; set; } = string.Empty;
    public Guid? RunId { get; set; }
    public Guid? SiteProfileId { get; set; }
    public Guid? SiteDefinitionId { get; set; }
    public string SiteName { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public List<AssessmentType> AssessmentTypes { get; set; } = [];
    /// <summary>
    /// Status holds the name of an AssessmentRunStatus value, e.g. "Completed", written with
    /// ToString in HttpAnalyzerScanRunClient.CreateRun.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    /// <summary>
    /// CreateRun converts the status's start and end times to UTC; both stay null while unset on
    /// the status.
    /// </summary>
    public DateTimeOffset? StartedAtUtc { get; set; }
    public DateTimeOffset? CompletedAtUtc { get; set; }
    public int TotalItems { get; set; }
    public int TotalScannedItems { get; set; }
    public int TotalSuccess { get; set; }
    public int TotalSkipped { get; set; }
    /// <summary>
    /// TotalErrors is not counted on its own: it is TotalScannedItems minus TotalSuccess minus
    /// TotalSkipped, e.g. 10 - 7 - 2 = 1.
    /// </summary>
    public int TotalErrors { get; set; }
}

/// <summary>
/// Items holds one page of errors; TotalCount and TotalPages are the analyzer's totals for the
/// profile at this PageSize.
/// </summary>
public class AnalyzerScanErrorPage
{
    public List<AnalyzerScanError> Items { get; set; } = [];
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
}

public class AnalyzerScanError
{
    public string? Url { get; set; }
    public string? PageName { get; set; }
    /// <summary>
    /// Holds the version-less content reference as a string, e.g. "42" rather than "42_7". This is
    /// the same key the scanner uses for its items.
    /// </summary>
    public string? ContentReference { get; set; }
    /// <summary>
    /// Nullable here, though the scanner sets it on every error it reports.
    /// </summary>
    public AssessmentType? AssessmentType { get; set; }
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// The scanner stamps this with the UTC time at which it builds the report.
    /// </summary>
    public DateTimeOffset OccurredAtUtc { get; set; }
}

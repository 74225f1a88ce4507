/*
 * Tracks the progress of one scan run, which is shared with the scanning code through the context
 * objects. It keeps, per content key, the check types expected and the status each finished type
 * reported. A key counts as scanned once every expected type has reported, and it is then classed
 * as skipped, succeeded or neither. InitializeItems sets the expectations and zeroes the totals,
 * and MarkItemsProcessed then records results as they arrive. The methods hold _progressLock while
 * they run; the plain property setters do not.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

using Dorvatix.CMS.AiAssistant.Data.Types;

public class AssessmentScanStatus
{
    private readonly object _progressLock = new();
    private Dictionary<string, HashSet<AssessmentType>> _expectedAssessmentTypesByContentKey = new();
    private Dictionary<string, Dictionary<AssessmentType, AssessmentRunPageStatus>> _finishedAssessmentTypesByContentKey = new();
    /// <summary>
    /// Keys already added to the totals, so each content key raises TotalScannedItems at most once,
    /// even if more results arrive for it later.
    /// </summary>
    private HashSet<string> _countedContentKeys = [];

    public Guid? RunId { get; set; }
    public string ScanId { get; set; } = string.Empty;
    public Guid? SiteId { get; set; }
    public Guid? SiteProfileId { get; set; }
    internal bool TracksAnalyzerRun { get; init; }
    public string SiteName { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public string UiLanguage { get; set; } = "en";

    public string? ErrorMessage { get; set; }
    public string? ErrorContentName { get; set; }
    public string? ErrorContentEditorialUrl { get; set; }

    public bool IsRunning { get; set; }
    public AssessmentRunStatus Status { get; set; } = AssessmentRunStatus.Queued;

    public AssessmentType? CurrentAssessmentType { get; set; }
    public AssessmentScanPage? CurrentPage { get; set; }

    /// <summary>
    /// Holds the number of distinct content keys, not pages; MarkItemsProcessed raises it when an
    /// unknown key reports.
    /// </summary>
    public int TotalItems { get; set; }
    public int TotalPages { get; set; }
    public int TotalScannedItems { get; set; }
    public int TotalSuccess { get; set; }
    public int TotalSkipped { get; set; }

    public DateTimeOffset? Started { get; set; }
    public DateTimeOffset? Updated { get; set; }
    public DateTimeOffset? Completed { get; set; }

    /// <summary>
    /// None of the methods here read or update this per-type map.
    /// </summary>
    public Dictionary<AssessmentType, ScanAssessmentTypeStatus> AssessmentTypes { get; set; } = [];

    public void SetCurrentPage(string url, string pageName, AssessmentType assessmentType)
    {
        lock (_progressLock)
        {
            CurrentAssessmentType = assessmentType;
            CurrentPage = new AssessmentScanPage
            {
                Url = url,
                PageName = pageName,
                AssessmentType = assessmentType
            };

            Updated = DateTimeOffset.Now;
        }
    }

    public void ClearCurrentPage()
    {
        lock (_progressLock)
        {
            CurrentAssessmentType = null;
            CurrentPage = null;
        }
    }

    public void InitializeItems(Dictionary<string, HashSet<AssessmentType>> assessmentTypesByContentKey)
    {
        lock (_progressLock)
        {
            // Copies each incoming set into a new dictionary with ordinal keys, so later changes
            // to the caller's sets do not change the expectations, and key matching is
            // case-sensitive.
            _expectedAssessmentTypesByContentKey = assessmentTypesByContentKey
                .ToDictionary(
                    x => x.Key,
                    x => new HashSet<AssessmentType>(x.Value),
                    StringComparer.Ordinal);
            // Clears all earlier results and counted keys, so calling this again restarts the
            // run's counts from zero.
            _finishedAssessmentTypesByContentKey = [];
            _countedContentKeys = [];
            CurrentAssessmentType = null;
            CurrentPage = null;
            TotalItems = _expectedAssessmentTypesByContentKey.Count;
            TotalScannedItems = 0;
            TotalSuccess = 0;
            TotalSkipped = 0;
        }
    }

    public void MarkItemsProcessed(AssessmentType assessmentType, IEnumerable<(string ContentKey, AssessmentRunPageStatus Status)> results)
    {
        // The lock body is the whole foreach, so an entire batch of results is recorded as one
        // step.
        lock (_progressLock)
        foreach (var result in results)
        {
            if (!_expectedAssessmentTypesByContentKey.TryGetValue(result.ContentKey, out var expectedAssessmentTypes))
            {
                // A key that was not initialized is added with only the reporting type expected,
                // so a single result completes it.
                expectedAssessmentTypes = [assessmentType];
                _expectedAssessmentTypesByContentKey[result.ContentKey] = expectedAssessmentTypes;
                TotalItems = _expectedAssessmentTypesByContentKey.Count;
            }

            if (!_finishedAssessmentTypesByContentKey.TryGetValue(result.ContentKey, out var finishedAssessmentTypes))
            {
                finishedAssessmentTypes = [];
                _finishedAssessmentTypesByContentKey[result.ContentKey] = finishedAssessmentTypes;
            }

            // A repeated result for the same type overwrites the stored status, but the totals do
            // not change if the key was already counted.
            finishedAssessmentTypes[assessmentType] = result.Status;

            // For example, with {A, B} expected, a result for A alone stops here; when B arrives,
            // both are present and the key is counted.
            if (_countedContentKeys.Contains(result.ContentKey) || !expectedAssessmentTypes.All(finishedAssessmentTypes.ContainsKey))
            {
                continue;
            }

            _countedContentKeys.Add(result.ContentKey);

            TotalScannedItems++;

            var contentStatuses = expectedAssessmentTypes
                .Select(x => finishedAssessmentTypes[x])
                .ToList();

            // All Skipped counts as skipped, and a mix of Skipped and non-failed statuses counts
            // as success. Any Failed, as in [Skipped, Failed], raises only TotalScannedItems.
            if (contentStatuses.All(x => x == AssessmentRunPageStatus.Skipped))
            {
                TotalSkipped++;
            }
            else if (contentStatuses.All(x => x != AssessmentRunPageStatus.Failed))
            {
                TotalSuccess++;
            }
        }
    }

    public IReadOnlyCollection<AssessmentType> GetExpectedAssessmentTypes(string contentKey)
    {
        lock (_progressLock)
        {
            // Returns a new array, so callers cannot change the internal set; an unknown key gives
            // an empty collection.
            return _expectedAssessmentTypesByContentKey.TryGetValue(contentKey, out var expectedAssessmentTypes)
                ? expectedAssessmentTypes.ToArray()
                : [];
        }
    }
}

public class AssessmentScanPage
{
    public string Url { get; set; } = string.Empty;
    public string? PageName { get; set; }
    public AssessmentType AssessmentType { get; set; }
}

/// <summary>
/// Per-type counters; nothing in this file updates them.
/// </summary>
public class ScanAssessmentTypeStatus
{
    public int CandidatePageCount { get; set; }
    public int ProcessedPageCount { get; set; }
    public int SucceededPageCount { get; set; }
    public int FailedPageCount { get; set; }
    public int SkippedPageCount { get; set; }
}

// Stand-in for the maker's analyzer service (api/Scan, api/Result/..., api/ScanRun/...), which
// scans a site's pages and keeps their assessments. It fetches each page it is sent (only from
// this machine), runs a few SEO checks on the HTML (title, meta description, H1, image alt text,
// canonical link, noindex, language, HTTP status), and keeps every result in memory. Types other
// than SEO are answered as skipped.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using HtmlAgilityPack;

public static class AnalyzerEndpoints
{
    private static readonly ConcurrentDictionary<string, AnalyzerAssessment> Assessments = new();
    private static readonly ConcurrentDictionary<string, ScanRun> Runs = new();
    private static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(30) };

    // AssessmentCategory and AssessmentSeverity values of the add-on.
    private const int SeoBasic = 1, SeoAdditional = 2, SeoIndexing = 6;
    private const int Pass = 1, Warning = 2, Error = 3;

    public static void MapAnalyzer(this WebApplication app)
    {
        app.MapPost("/api/Scan", async (ScanRequest request) =>
        {
            var assessments = new List<AnalyzerAssessment>();
            foreach (var type in request.AssessmentTypes.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var assessment = string.Equals(type, "Seo", StringComparison.OrdinalIgnoreCase)
                    ? await ScanSeoAsync(request)
                    : NewAssessment(request, type, "skipped", "This stand-in assesses SEO only.");
                Assessments[assessment.Id] = assessment;
                assessments.Add(assessment);
            }

            return Results.Ok(new { isSuccess = true, data = new { assessments } });
        });

        app.MapPost("/api/Result", (ResultQuery query) => Results.Ok(Latest(query.SiteProfileIds, query.SiteDefinitionIds, query.AssessmentType, query.Language).Select(ToListItem)));

        app.MapPost("/api/Result/pages", (PagedQuery query) =>
        {
            var scopes = query.Scopes.Select(x => (x.SiteDefinitionId, x.Language)).ToHashSet();
            var items = Latest(null, null, query.AssessmentType, null)
                .Where(x => scopes.Contains((x.SiteDefinitionId ?? "", x.Language)))
                .Where(x => string.IsNullOrWhiteSpace(query.SearchText)
                            || (x.PageName ?? "").Contains(query.SearchText, StringComparison.OrdinalIgnoreCase)
                            || x.Url.Contains(query.SearchText, StringComparison.OrdinalIgnoreCase));
            items = query.SortBy?.ToLowerInvariant() switch
            {
                "score" => query.SortDesc ? items.OrderByDescending(x => x.Score) : items.OrderBy(x => x.Score),
                "scannedatutc" => query.SortDesc ? items.OrderByDescending(x => x.ScannedAtUtc) : items.OrderBy(x => x.ScannedAtUtc),
                _ => query.SortDesc ? items.OrderByDescending(x => x.PageName) : items.OrderBy(x => x.PageName)
            };
            var all = items.ToList();
            return Results.Ok(new { totalCount = all.Count, items = all.Skip((query.Page - 1) * query.ItemsPerPage).Take(query.ItemsPerPage).Select(ToListItem) });
        });

        app.MapGet("/api/Result/latest", (string issuePageId, string? assessmentType) =>
            Latest(null, null, assessmentType, null).FirstOrDefault(x => x.IssuePageId == issuePageId) is { } latest
                ? Results.Ok(latest)
                : Results.NotFound());

        app.MapGet("/api/Result/score-history", (string issuePageId, string? assessmentType) => Results.Ok(Assessments.Values
            .Where(x => x.IssuePageId == issuePageId && SameType(x, assessmentType) && x.Status == "completed")
            .OrderBy(x => x.ScannedAtUtc)
            .Select(x => new { date = x.ScannedAtUtc.ToString("yyyy-MM-dd"), score = x.Score })));

        app.MapDelete("/api/Result/issue-page/{issuePageId}", (string issuePageId) =>
        {
            foreach (var assessment in Assessments.Values.Where(x => x.IssuePageId == issuePageId).ToList())
            {
                Assessments.TryRemove(assessment.Id, out _);
            }

            return Results.NoContent();
        });

        app.MapPost("/api/Result/rules", (RuleQuery query) => Results.Ok(FailedChecks(query)
            .GroupBy(x => x.Check.RuleId)
            .Select(g => new
            {
                ruleId = g.Key,
                title = g.First().Check.Title,
                assessmentRuleId = RuleGuid(g.Key),
                category = g.First().Check.Category,
                severity = g.Max(x => x.Check.Severity),
                priority = g.First().Check.Priority,
                affectedPageCount = g.Select(x => x.Assessment.IssuePageId).Distinct().Count(),
                checkCount = g.LongCount()
            })));

        app.MapPost("/api/Result/rules/summary", (RuleQuery query) =>
        {
            var failed = FailedChecks(query).ToList();
            return Results.Ok(new
            {
                totalIssueCount = failed.Count,
                errorCount = failed.Count(x => x.Check.Severity == Error),
                warningCount = failed.Count(x => x.Check.Severity == Warning),
                checkCount = Scoped(query).Sum(x => (long)x.Checks.Count),
                errorPageCount = failed.Where(x => x.Check.Severity == Error).Select(x => x.Assessment.IssuePageId).Distinct().Count(),
                totalPageCount = Scoped(query).Select(x => x.IssuePageId).Distinct().Count(),
                highCount = failed.Count(x => x.Check.Priority == 1),
                mediumCount = failed.Count(x => x.Check.Priority == 2),
                lowCount = failed.Count(x => x.Check.Priority == 3),
                contentEditingCount = failed.Count
            });
        });

        app.MapPost("/api/Result/rules/affected-pages", (RuleQuery query) => Results.Ok(FailedChecks(query)
            .Where(x => RuleGuid(x.Check.RuleId).ToString() == query.RuleId)
            .GroupBy(x => x.Assessment.IssuePageId)
            .Select(g => new
            {
                issuePageId = g.Key,
                contentReference = g.First().Assessment.ContentReference,
                pageName = g.First().Assessment.PageName ?? "",
                language = g.First().Assessment.Language,
                checkCount = g.Count()
            })));

        app.MapPost("/api/ScanRun", (ScanRun run) =>
        {
            run.ScanId = Guid.NewGuid().ToString("N");
            run.Status = "Running";
            run.StartedAtUtc ??= DateTimeOffset.UtcNow;
            Runs[run.ScanId] = run;
            return Results.Ok(run);
        });

        app.MapPost("/api/ScanRun/{scanId}/finish", (string scanId, ScanRun finished) =>
        {
            if (!Runs.TryGetValue(scanId, out var run))
            {
                return Results.NotFound();
            }

            finished.ScanId = scanId;
            finished.Errors = run.Errors;
            finished.StartedAtUtc = run.StartedAtUtc;
            finished.CompletedAtUtc ??= DateTimeOffset.UtcNow;
            Runs[scanId] = finished;
            return Results.Ok(finished);
        });

        app.MapPost("/api/ScanRun/{scanId}/errors", (string scanId, ScanError error) =>
        {
            if (!Runs.TryGetValue(scanId, out var run))
            {
                return Results.NotFound();
            }

            lock (run.Errors)
            {
                run.Errors.Add(error);
            }

            return Results.Ok();
        });

        app.MapGet("/api/ScanRun/latest", (string siteProfileId) =>
            LatestRun(siteProfileId) is { } run ? Results.Ok(run) : Results.NotFound());

        app.MapGet("/api/ScanRun/errors", (string siteProfileId, int? pageNumber, int? pageSize) =>
        {
            if (LatestRun(siteProfileId) is not { } run)
            {
                return Results.NotFound();
            }

            var page = Math.Max(1, pageNumber ?? 1);
            var size = Math.Max(1, pageSize ?? 20);
            return Results.Ok(new
            {
                items = run.Errors.Skip((page - 1) * size).Take(size),
                pageNumber = page,
                pageSize = size,
                totalCount = run.Errors.Count,
                totalPages = (run.Errors.Count + size - 1) / size
            });
        });
    }

    private static async Task<AnalyzerAssessment> ScanSeoAsync(ScanRequest request)
    {
        if (!Uri.TryCreate(request.Url, UriKind.Absolute, out var uri) || !uri.IsLoopback)
        {
            return NewAssessment(request, "Seo", "failed", $"The stand-in only fetches pages on this machine, not '{request.Url}'.");
        }

        HttpStatusCode status;
        string html;
        try
        {
            using var response = await Http.GetAsync(uri);
            status = response.StatusCode;
            html = await response.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            return NewAssessment(request, "Seo", "failed", $"Could not fetch {request.Url}: {ex.Message}");
        }

        var assessment = NewAssessment(request, "Seo", "completed", null);
        assessment.Checks = SeoChecks(html, (int)status);
        var max = assessment.Checks.Sum(x => x.MaxScore);
        assessment.Score = max <= 0 ? 100 : Math.Round(assessment.Checks.Sum(x => x.Score) / max * 100, 1);
        return assessment;
    }

    /// <summary>
    /// Each check scores its weight when it passes, 80 % of it on a warning and nothing on an error.
    /// </summary>
    internal static List<Check> SeoChecks(string html, int statusCode)
    {
        var document = new HtmlDocument();
        document.LoadHtml(html);
        var root = document.DocumentNode;
        var checks = new List<Check>();

        void Add(string ruleId, string title, int category, int weight, int severity, string message, int priority)
            => checks.Add(new Check
            {
                CheckId = Guid.NewGuid().ToString("N"),
                Engine = "stand-in",
                RuleId = ruleId,
                Title = title,
                Category = category,
                Severity = severity,
                Message = message,
                MaxScore = weight,
                Score = severity == Pass ? weight : severity == Warning ? weight * 0.8 : 0,
                Priority = priority
            });

        var statusOk = statusCode is >= 200 and < 300;
        Add("seo-http-status", "HTTP status code", SeoIndexing, 13, statusOk ? Pass : Error, $"The page answered {statusCode}.", 1);

        var titles = root.SelectNodes("//head/title");
        var title = WebUtility.HtmlDecode(titles?.FirstOrDefault()?.InnerText ?? "").Trim();
        Add("seo-title", "Page title", SeoBasic, 7,
            title.Length == 0 ? Error : titles!.Count > 1 || title.Length < 30 || title.Length > 60 ? Warning : Pass,
            title.Length == 0 ? "The page has no title." : titles!.Count > 1 ? "The page has more than one title." : $"The title is {title.Length} characters long (30-60 recommended).", 1);

        var description = WebUtility.HtmlDecode(root.SelectSingleNode("//meta[@name='description']")?.GetAttributeValue("content", "") ?? "").Trim();
        Add("seo-meta-description", "Meta description", SeoBasic, 7,
            description.Length == 0 ? Error : description.Length < 70 || description.Length > 160 ? Warning : Pass,
            description.Length == 0 ? "The page has no meta description." : $"The meta description is {description.Length} characters long (70-160 recommended).", 2);

        var h1Count = root.SelectNodes("//h1")?.Count(x => !string.IsNullOrWhiteSpace(x.InnerText)) ?? 0;
        Add("seo-h1", "Main heading (H1)", SeoBasic, 7, h1Count == 1 ? Pass : h1Count == 0 ? Error : Warning,
            h1Count == 1 ? "The page has one H1." : $"The page has {h1Count} H1 headings; one is expected.", 2);

        var images = root.SelectNodes("//img[@src]")?.ToList() ?? [];
        var withoutAlt = images.Count(x => string.IsNullOrWhiteSpace(x.GetAttributeValue("alt", "")));
        Add("seo-img-alt", "Image alt text", SeoBasic, 5, withoutAlt == 0 ? Pass : Error,
            $"{withoutAlt} of {images.Count} images have no alt text.", 2);

        var canonical = root.SelectSingleNode("//link[@rel='canonical']")?.GetAttributeValue("href", "");
        Add("seo-canonical", "Canonical link", SeoBasic, 7, string.IsNullOrWhiteSpace(canonical) ? Warning : Pass,
            string.IsNullOrWhiteSpace(canonical) ? "The page has no canonical link." : $"The canonical link is {canonical}.", 3);

        var robots = root.SelectSingleNode("//meta[@name='robots']")?.GetAttributeValue("content", "") ?? "";
        var noindex = robots.Contains("noindex", StringComparison.OrdinalIgnoreCase);
        Add("seo-noindex", "Indexing allowed", SeoIndexing, 13, noindex ? Error : Pass,
            noindex ? "The page tells search engines not to index it." : "Search engines may index the page.", 1);

        var lang = root.SelectSingleNode("//html")?.GetAttributeValue("lang", "") ?? "";
        Add("seo-html-lang", "Page language", SeoAdditional, 2, string.IsNullOrWhiteSpace(lang) ? Warning : Pass,
            string.IsNullOrWhiteSpace(lang) ? "The html element has no lang attribute." : $"The page language is {lang}.", 3);

        return checks;
    }

    private static AnalyzerAssessment NewAssessment(ScanRequest request, string type, string status, string? error) => new()
    {
        Id = Guid.NewGuid().ToString("N"),
        AssessmentType = type.ToLowerInvariant(),
        Status = status,
        ErrorMessage = error,
        ScanId = request.ScanId,
        SiteProfileId = request.SiteProfileId,
        SiteDefinitionId = request.SiteDefinitionId,
        IssuePageId = request.IssuePageId,
        ContentReference = request.ContentReference,
        PageName = request.PageName,
        Url = request.Url,
        Language = request.Language,
        ScannedAtUtc = DateTimeOffset.UtcNow
    };

    private static bool SameType(AnalyzerAssessment assessment, string? type)
        => string.IsNullOrWhiteSpace(type) || string.Equals(assessment.AssessmentType, type, StringComparison.OrdinalIgnoreCase);

    private static IEnumerable<AnalyzerAssessment> Latest(string[]? siteProfileIds, string[]? siteDefinitionIds, string? type, string? language)
        => Assessments.Values
            .Where(x => SameType(x, type))
            .Where(x => siteProfileIds is not { Length: > 0 } && siteDefinitionIds is not { Length: > 0 }
                        || siteProfileIds?.Contains(x.SiteProfileId) == true
                        || siteDefinitionIds?.Contains(x.SiteDefinitionId) == true)
            .Where(x => string.IsNullOrWhiteSpace(language) || string.Equals(x.Language, language, StringComparison.OrdinalIgnoreCase))
            .GroupBy(x => (x.IssuePageId, x.AssessmentType))
            .Select(g => g.OrderByDescending(x => x.ScannedAtUtc).First());

    private static IEnumerable<AnalyzerAssessment> Scoped(RuleQuery query)
        => Latest(query.Scope == "site" ? null : query.SiteProfileIds, query.SiteDefinitionIds, query.AssessmentType, query.Language);

    private static IEnumerable<(AnalyzerAssessment Assessment, Check Check)> FailedChecks(RuleQuery query)
        => Scoped(query).SelectMany(a => a.Checks.Where(c => c.Severity != Pass).Select(c => (a, c)));

    private static ScanRun? LatestRun(string siteProfileId)
        => Runs.Values.Where(x => string.Equals(x.SiteProfileId, siteProfileId, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(x => x.StartedAtUtc).FirstOrDefault();

    private static Guid RuleGuid(string ruleId) => new(MD5.HashData(Encoding.UTF8.GetBytes(ruleId)));

    private static object ToListItem(AnalyzerAssessment x) => new
    {
        x.Id, x.SiteProfileId, x.IssuePageId, x.SiteDefinitionId, x.ContentReference, x.AssessmentType, x.Url,
        x.Language, x.Status, x.PageName, x.ErrorMessage, x.ScannedAtUtc, x.Score
    };

    public sealed class ScanRequest
    {
        public string? ScanId { get; set; }
        public string? SiteDefinitionId { get; set; }
        public string? SiteProfileId { get; set; }
        public string? IssuePageId { get; set; }
        public string? ContentReference { get; set; }
        public string? PageName { get; set; }
        public string[] AssessmentTypes { get; set; } = [];
        public string Url { get; set; } = "";
        public string Language { get; set; } = "";
    }

    public sealed class ResultQuery
    {
        public string[]? SiteProfileIds { get; set; }
        public string[]? SiteDefinitionIds { get; set; }
        public string? AssessmentType { get; set; }
        public string? Language { get; set; }
    }

    public sealed class PagedQuery
    {
        public List<PageScope> Scopes { get; set; } = [];
        public string? AssessmentType { get; set; }
        public string? SearchText { get; set; }
        public string? SortBy { get; set; }
        public bool SortDesc { get; set; }
        public int Page { get; set; } = 1;
        public int ItemsPerPage { get; set; } = 10;
    }

    public sealed class PageScope
    {
        public string SiteDefinitionId { get; set; } = "";
        public string Language { get; set; } = "";
    }

    public sealed class RuleQuery
    {
        public string[]? SiteProfileIds { get; set; }
        public string[]? SiteDefinitionIds { get; set; }
        public string? RuleId { get; set; }
        public string? AssessmentType { get; set; }
        public string? Scope { get; set; }
        public string? Language { get; set; }
    }

    public sealed class AnalyzerAssessment
    {
        public string Id { get; set; } = "";
        public string AssessmentType { get; set; } = "";
        public string Status { get; set; } = "";
        public string? ErrorMessage { get; set; }
        public string? ScanId { get; set; }
        public string? SiteProfileId { get; set; }
        public string? SiteDefinitionId { get; set; }
        public string? IssuePageId { get; set; }
        public string? ContentReference { get; set; }
        public string? PageName { get; set; }
        public string Url { get; set; } = "";
        public string Language { get; set; } = "";
        public DateTimeOffset ScannedAtUtc { get; set; }
        public double Score { get; set; }
        public List<Check> Checks { get; set; } = [];
        public List<object> Artifacts { get; set; } = [];
    }

    public sealed class Check
    {
        public string CheckId { get; set; } = "";
        public string Engine { get; set; } = "";
        public string RuleId { get; set; } = "";
        public string IssueScope { get; set; } = "page";
        public int Category { get; set; }
        public int Severity { get; set; }
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public double Score { get; set; }
        public double MaxScore { get; set; }
        public int? Priority { get; set; }
    }

    public sealed class ScanRun
    {
        public string ScanId { get; set; } = "";
        public string? RunId { get; set; }
        public string? SiteProfileId { get; set; }
        public string? SiteDefinitionId { get; set; }
        public string SiteName { get; set; } = "";
        public string Language { get; set; } = "";
        public List<int> AssessmentTypes { get; set; } = [];
        public string Status { get; set; } = "";
        public DateTimeOffset? StartedAtUtc { get; set; }
        public DateTimeOffset? CompletedAtUtc { get; set; }
        public int TotalItems { get; set; }
        public int TotalScannedItems { get; set; }
        public int TotalSuccess { get; set; }
        public int TotalSkipped { get; set; }
        public int TotalErrors { get; set; }
        public List<ScanError> Errors { get; set; } = [];
    }

    public sealed class ScanError
    {
        public string? Url { get; set; }
        public string? PageName { get; set; }
        public string? ContentReference { get; set; }
        public int? AssessmentType { get; set; }
        public string Message { get; set; } = "";
        public DateTimeOffset OccurredAtUtc { get; set; }
    }
}

/*
 * Checks when a page's main content last changed, and warns when that date is missing or over a
 * year old. CheckAsync walks the creative works in the assessment context. It takes the latest
 * DateModified from any web page, article, blog posting or news article, including works nested
 * under MainEntity or HasPart. A recent date passes with status "valid". Otherwise a warning
 * carries "missingDate" or "outdated", and only warnings get assessment details.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Schemas;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.ContentFreshness;

internal partial class ContentFreshnessChecker : ContentFreshnessPageIssueCheckerBase
{
    public const string IdRaw = "5cc232f1-3ed2-4f5b-852d-406bc724415c";
    public static Guid IdValue = new(IdRaw);
    public const string CheckTypeValue = ContentFreshnessConstants.CheckType;

    public override Guid Id => IdValue;
    public override string CheckType => CheckTypeValue;

    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentPriority Priority => AssessmentPriority.Low;
    public override AssessmentScope Scope => AssessmentScope.Public;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        var latestDate = GetLatestRelevantDate(context.CreativeWorks);
        var status = "valid";
        AssessmentSeverity severity = AssessmentSeverity.Pass;
        IEnumerable<AssessmentDetail>? additionalResults = null;
        Dictionary<string, object>? additionalData = null;

        // The cutoff is local time one year back. A page last modified 13 months ago is outdated
        // and 11 months ago passes. Only the outdated case attaches lastModifiedDate as extra
        // data.
        if (!latestDate.HasValue)
        {
            status = "missingDate";
            severity = AssessmentSeverity.Warning;
        }
        else if (latestDate.Value < DateTime.Now.AddYears(-1))
        {
            status = "outdated";
            severity = AssessmentSeverity.Warning;
            additionalData = new()
            {
                { "lastModifiedDate", latestDate.Value }
            };
        }

        if (severity != AssessmentSeverity.Pass)
        {
            additionalResults = CreateAssessmentDetails(status, null, null, additionalData);
        }

        return CreateAssessmentResultTask(severity, status, totalMaxScore, normalizedPercentage, details: additionalResults);
    }

    /// <summary>
    /// Searches depth-first. A work's own date counts only if the work is main content, but its
    /// nested works are always searched, so an article inside another kind of entity still counts.
    /// A DateTimeOffset is reduced to its DateTime part, which drops the offset. Any other value
    /// type counts as no date.
    /// </summary>
    private DateTime? GetLatestRelevantDate(IEnumerable<ICreativeWork> works)
    {
        DateTime? latestDate = null;
        foreach (var work in works)
        {
            if (IsMainContent(work))
            {
                if (work.DateModified.HasValue)
                {
                    var date = ((DateTime?)work.DateModified is DateTime dt) ? dt
                               : ((DateTimeOffset?)work.DateModified is DateTimeOffset dto) ? dto.DateTime
                               : (DateTime?)null;

                    latestDate = GetLatest(latestDate, date);
                }
            }

            var nested = work.MainEntity.OfType<ICreativeWork>().Concat(work.HasPart);
            if (nested.Any())
            {
                var nestedDate = GetLatestRelevantDate(nested);
                latestDate = GetLatest(latestDate, nestedDate);
            }
        }
        return latestDate;
    }

    /// <summary>
    /// Maximum that tolerates null: returns the other value when one is null, and null when both
    /// are.
    /// </summary>
    private DateTime? GetLatest(DateTime? d1, DateTime? d2)
    {
        if (!d1.HasValue) return d2;
        if (!d2.HasValue) return d1;
        return d1 > d2 ? d1 : d2;
    }

    private bool IsMainContent(ICreativeWork work)
    {
        return work is IWebPage or IArticle or IBlogPosting or INewsArticle;
    }
}

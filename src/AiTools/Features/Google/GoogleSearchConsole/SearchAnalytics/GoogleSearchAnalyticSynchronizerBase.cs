/*
 * Turns freshly fetched metrics into lists of new and changed stored records, with one overload
 * for daily rows and one for period rows. Each incoming row is matched to a stored page by exact
 * URL, to a stored phrase by text ignoring case, then to an existing metric record by page, phrase and
 * date or period. Records that don't exist are created with new ids. Existing ones are modified in
 * place and returned only when a figure differs, so the caller must save both lists.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

internal abstract class GoogleSearchAnalyticSynchronizerBase : GoogleDataSynchronizerBase
{
    /// <summary>
    /// Rows whose page is not in existingPages are dropped, so pages must be stored before this
    /// runs.
    /// </summary>
    protected (List<GscPageKeyword> newMetrics, List<GscPageKeyword> updatedMetrics) ProcessMetricsForSyncing(
        SiteMapping siteMapping,
        List<GscPage> existingPages,
        List<GscKeyword> existingKeywords,
        List<GscPageKeyword> existingMetrics,
        List<SitePageKeywordAnalyticModel> metricsToSync)
    {
        var newMetrics = new List<GscPageKeyword>();
        var updatedMetrics = new List<GscPageKeyword>();

        // Rows without a date, such as those from periodic fetches, can't be tied to a day and are
        // ignored.
        foreach (var record in metricsToSync.Where(x => x.Date != null))
        {
            var pageId = existingPages.FirstOrDefault(x => x.Url == record.Page)?.Id;
            if (!pageId.HasValue)
                continue;

            // A phrase that is not found gives null, so the row is then matched and stored as a
            // page-level figure instead of being skipped.
            var keywordId = record.Keyword != null ? existingKeywords.FirstOrDefault(x => string.Equals(x.Keyword, record.Keyword, StringComparison.OrdinalIgnoreCase))?.Id : null;
            // Only year, month and day are compared, so a stored time of day doesn't prevent a
            // match.
            var model = existingMetrics.FirstOrDefault(x => x.GscPageId == pageId && x.GscKeywordId == keywordId &&
                                                           x.Date.Year == record.Date.Value.Year &&
                                                           x.Date.Month == record.Date.Value.Month &&
                                                           x.Date.Day == record.Date.Value.Day);
            // The cast cuts off the fraction, so 3.9 becomes 3, and a null becomes 0.
            var impressions = (int?)record.Impressions ?? 0;
            var clicks = (int?)record.Clicks ?? 0;
            var position = MathHelpers.RoundTwoDecimalPlaces((decimal)(record.Position ?? 0));

            if (model == null)
            {
                model = new GscPageKeyword
                {
                    Id = Guid.NewGuid(),
                    GscPageId = pageId.Value,
                    GscKeywordId = keywordId,
                    Date = record.Date.Value,
                    Impressions = impressions,
                    Clicks = clicks,
                    Position = position
                };
                newMetrics.Add(model);
            }
            else
            {
                // The stored position is rounded the same way as the new one, so differences
                // beyond two decimals don't count as a change. A stored null position always
                // counts as a change.
                var currentPosition = model.Position.HasValue ? MathHelpers.RoundTwoDecimalPlaces(model.Position.Value) : (decimal?)null;

                if (model.Impressions != impressions || model.Clicks != clicks || position.Equals(currentPosition) == false)
                {
                    model.Impressions = impressions;
                    model.Clicks = clicks;
                    model.Position = position;
                    updatedMetrics.Add(model);
                }
            }
        }

        return (newMetrics, updatedMetrics);
    }

    protected (List<GscPageKeywordPeriodic> newMetrics, List<GscPageKeywordPeriodic> updatedMetrics) ProcessMetricsForSyncing(
        SiteMapping siteMapping,
        List<GscPage> existingPages,
        List<GscKeyword> existingKeywords,
        List<GscPageKeywordPeriodic> existingMetrics,
        List<PeriodicSitePageKeywordAnalyticModel> metricsToSync)
    {
        var newMetrics = new List<GscPageKeywordPeriodic>();
        var updatedMetrics = new List<GscPageKeywordPeriodic>();

        // Unlike the daily overload, this one does not filter on Date, because period rows are
        // keyed by StartDate and EndDate.
        foreach (var record in metricsToSync)
        {
            var pageId = existingPages.FirstOrDefault(x => x.Url == record.Page)?.Id;
            if (!pageId.HasValue)
                continue;

            var keywordId = record.Keyword != null ? existingKeywords.FirstOrDefault(x => string.Equals(x.Keyword, record.Keyword, StringComparison.OrdinalIgnoreCase))?.Id : null;
            // Stored dates are cut to midnight before they are compared with the row's bounds. The
            // period type is compared as its int value, the same form used when a record is
            // created.
            var model = existingMetrics.FirstOrDefault(x => x.GscPageId == pageId && x.GscKeywordId == keywordId &&
                                                            x.StartDate.Date == record.StartDate &&
                                                            x.EndDate.Date == record.EndDate &&
                                                            x.PeriodType == (int)record.PeriodType);
            var impressions = (int?)record.Impressions ?? 0;
            var clicks = (int?)record.Clicks ?? 0;
            var position = MathHelpers.RoundTwoDecimalPlaces((decimal)(record.Position ?? 0));

            if (model == null)
            {
                model = new GscPageKeywordPeriodic
                {
                    Id = Guid.NewGuid(),
                    GscPageId = pageId.Value,
                    GscKeywordId = keywordId,
                    StartDate = record.StartDate.Date,
                    EndDate = record.EndDate.Date,
                    Impressions = impressions,
                    Clicks = clicks,
                    Position = position,
                    PeriodType = (int)record.PeriodType
                };
                newMetrics.Add(model);
            }
            else
            {
                var currentPosition = model.Position.HasValue ? MathHelpers.RoundTwoDecimalPlaces(model.Position.Value) : (decimal?)null;

                if (model.Impressions != impressions || model.Clicks != clicks || position.Equals(currentPosition) == false)
                {
                    model.Impressions = impressions;
                    model.Clicks = clicks;
                    model.Position = position;
                    updatedMetrics.Add(model);
                }
            }
        }

        return (newMetrics, updatedMetrics);
    }

    protected string CombineMessage(List<string> messages, string siteName, string synchronizerName)
    {
        // Returns null rather than an empty summary when there are no messages.
        return messages.Count > 0
            ? $"{synchronizerName} synchronization on the site {siteName}: {string.Join("; ", messages)}."
            : null;
    }
}

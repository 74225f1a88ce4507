/*
 * Answers gsc_capacity: for each granularity (daily, weekly, monthly) the first and last synced
 * bucket of the chat site's Search Console data, with the bucket rules the query tool enforces.
 */
using System.Globalization;
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Logging;
using static Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc.GscChatConstants;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc;

internal sealed class GscCapacityService(ISiteMappingLoader siteMappingLoader, IGscPageKeywordPeriodicRepository periodicRepository)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(GscCapacityService));

    /// <summary>
    /// Returns JSON in every case except cancellation: a missing mapping or any thrown exception
    /// becomes status error with a code.
    /// </summary>
    public async Task<string> ExecuteAsync(Guid siteDefinitionId, JsonElement arguments, CancellationToken cancellationToken)
    {
        try
        {
            // Shares the query tool's lookup, so the site counts as connected only if its mapping
            // has a non-blank Search Console URL.
            var mapping = await GscChatQueryService.FindMappingAsync(siteMappingLoader, siteDefinitionId);
            if (mapping is null)
                return JsonSerializer.Serialize(new { status = ChatToolStatuses.Error, error = ErrorCodes.GscNotConnected });

            var today = DateTime.UtcNow.Date;
            var granularities = new List<object>();
            // Each tuple gives the output name, stored period type, look-back window and bucket
            // label; weekly looks back 371 days (53 weeks) and monthly 775 days (25 months of 31
            // days).
            foreach (var (name, type, lookBack, bucket) in new[]
            {
                (Granularities.Daily, GscPeriodType.Daily, TimeSpan.FromDays(DailyRetentionDays), "day"),
                (Granularities.Weekly, GscPeriodType.Weekly, TimeSpan.FromDays(7 * 53), CapacityManifest.WeeklyBucket),
                (Granularities.Monthly, GscPeriodType.Monthly, TimeSpan.FromDays(31 * 25), CapacityManifest.MonthlyBucket)
            })
            {
                // Three sequential reads, one per granularity. firstDate is the earliest row start
                // and lastDate the latest row end, so gaps between them are not reported.
                var rows = await periodicRepository.GetManyAsync(mapping.Id, today - lookBack, today, type, cancellationToken);
                // Only daily gets maximumWindowDays, matching the query service, which limits the
                // length of daily custom ranges only.
                granularities.Add(new
                {
                    granularity = name,
                    bucket,
                    available = rows.Count > 0,
                    firstDate = rows.Count > 0 ? rows.Min(row => row.StartDate).ToString(DateFormat, CultureInfo.InvariantCulture) : null,
                    lastDate = rows.Count > 0 ? rows.Max(row => row.EndDate).ToString(DateFormat, CultureInfo.InvariantCulture) : null,
                    maximumWindowDays = type == GscPeriodType.Daily ? MaximumDailyWindowDays : (int?)null
                });
            }

            return JsonSerializer.Serialize(new { status = "success", checkedAtUtc = DateTime.UtcNow, granularities });
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Error("gsc_capacity failed.", exception);
            return JsonSerializer.Serialize(new { status = ChatToolStatuses.Error, error = ErrorCodes.QueryFailed });
        }
    }
}

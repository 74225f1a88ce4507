// Stand-in for Google's GA4 Data API servers: the per-property token quota and concurrent-request
// limit. Each report costs 1 token plus 1 per 100 data rows read; the limits come from the data
// file's "quota" section. A request over a limit fails with StatusCode.ResourceExhausted and a
// google.rpc.Status (QuotaFailure) in the grpc-status-details-bin trailer, as the real servers do.
using System.Collections.Concurrent;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Google.Rpc;
using Google.StandIn;
using Grpc.Core;

namespace Google.Analytics.Data.V1Beta;

/// <summary>
/// Begin counts one more running request for the property and throws if the running count or any
/// token counter is already at its limit; Charge adds the report's tokens to static counters keyed
/// by property and UTC day or hour, and Dispose releases the running slot, so each ledger must be
/// disposed once its report is done.
/// </summary>
internal sealed class QuotaLedger : IDisposable
{
    private static readonly ConcurrentDictionary<string, int> InFlight = new();
    private static readonly ConcurrentDictionary<string, int> Consumed = new();

    private readonly QuotaLimits _limits;
    private readonly string _propertyId;
    private readonly DateTime _now = DateTime.UtcNow;
    private bool _disposed;

    private QuotaLedger(QuotaLimits limits, string propertyId)
    {
        _limits = limits;
        _propertyId = propertyId;
    }

    private string DayKey => $"{_propertyId}:day:{_now:yyyyMMdd}";
    private string HourKey => $"{_propertyId}:hour:{_now:yyyyMMddHH}";
    private string ProjectHourKey => $"project:hour:{_now:yyyyMMddHH}";

    public static QuotaLedger Begin(QuotaLimits limits, string propertyId)
    {
        var ledger = new QuotaLedger(limits, propertyId);
        var running = InFlight.AddOrUpdate(propertyId, 1, (_, n) => n + 1);
        if (running > limits.ConcurrentRequests)
        {
            ledger.Dispose();
            throw Exhausted(propertyId, "Exhausted concurrent requests quota.", "analyticsdata.googleapis.com/concurrent_requests", "ConcurrentRequestsPerProperty");
        }

        ledger.Check(ledger.DayKey, limits.TokensPerDay, "Exhausted property tokens per day quota.", "TokensPerDayPerProperty");
        ledger.Check(ledger.HourKey, limits.TokensPerHour, "Exhausted property tokens per hour quota.", "TokensPerHourPerProperty");
        ledger.Check(ledger.ProjectHourKey, limits.TokensPerProjectPerHour, "Exhausted property tokens per project per hour quota.", "TokensPerProjectPerHour");
        return ledger;
    }

    /// <summary>Charges the report's tokens and returns the quota state when it was asked for.</summary>
    public PropertyQuota? Charge(int rowsRead, bool returnQuota)
    {
        var tokens = 1 + rowsRead / 100;
        var day = Consumed.AddOrUpdate(DayKey, tokens, (_, n) => n + tokens);
        var hour = Consumed.AddOrUpdate(HourKey, tokens, (_, n) => n + tokens);
        var projectHour = Consumed.AddOrUpdate(ProjectHourKey, tokens, (_, n) => n + tokens);
        if (!returnQuota)
        {
            return null;
        }

        // The server-error and thresholded-request quotas always report zero consumed and their
        // full limit as remaining here, while the real API counts such requests against them.
        return new PropertyQuota
        {
            TokensPerDay = new QuotaStatus { Consumed = tokens, Remaining = Math.Max(0, _limits.TokensPerDay - day) },
            TokensPerHour = new QuotaStatus { Consumed = tokens, Remaining = Math.Max(0, _limits.TokensPerHour - hour) },
            TokensPerProjectPerHour = new QuotaStatus { Consumed = tokens, Remaining = Math.Max(0, _limits.TokensPerProjectPerHour - projectHour) },
            ConcurrentRequests = new QuotaStatus { Consumed = 0, Remaining = Math.Max(0, _limits.ConcurrentRequests - InFlight.GetValueOrDefault(_propertyId)) },
            ServerErrorsPerProjectPerHour = new QuotaStatus { Consumed = 0, Remaining = _limits.ServerErrorsPerProjectPerHour },
            PotentiallyThresholdedRequestsPerHour = new QuotaStatus { Consumed = 0, Remaining = _limits.PotentiallyThresholdedRequestsPerHour },
        };
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            _disposed = true;
            InFlight.AddOrUpdate(_propertyId, 0, (_, n) => Math.Max(0, n - 1));
        }
    }

    private void Check(string key, int limit, string message, string quotaId)
    {
        if (Consumed.GetValueOrDefault(key) >= limit)
        {
            Dispose();
            throw Exhausted(_propertyId, message, "analyticsdata.googleapis.com/tokens", quotaId);
        }
    }

    private static RpcException Exhausted(string propertyId, string message, string quotaMetric, string quotaId)
    {
        var status = new Google.Rpc.Status { Code = (int)StatusCode.ResourceExhausted, Message = message };
        status.Details.Add(Any.Pack(new QuotaFailure
        {
            Violations =
            {
                new QuotaFailure.Types.Violation
                {
                    Subject = $"properties/{propertyId}",
                    Description = message,
                    QuotaMetric = quotaMetric,
                    QuotaId = quotaId,
                },
            },
        }));
        var trailers = new Metadata { { "grpc-status-details-bin", status.ToByteArray() } };
        return new RpcException(new Grpc.Core.Status(StatusCode.ResourceExhausted, message), trailers);
    }
}

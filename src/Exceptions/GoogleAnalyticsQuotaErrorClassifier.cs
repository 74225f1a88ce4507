/*
 * Decides whether a ResourceExhausted RpcException is the concurrent request limit. It checks the
 * status detail text first, then decodes the rich status carried in the binary trailer and
 * searches QuotaFailure violations and ErrorInfo reason and metadata. Any other status code, a
 * missing trailer or undecodable bytes count as no match.
 */
using System;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Google.Rpc;
using Grpc.Core;

namespace Dorvatix.CMS.AiAssistant.Exceptions;

// Detects the concurrent request limit in the status detail, QuotaFailure or ErrorInfo.
internal static class GoogleAnalyticsQuotaErrorClassifier
{
    private const string GrpcStatusDetailsKey = "grpc-status-details-bin";

    public static bool IsConcurrentRequestLimit(RpcException exception)
    {
        if (exception.StatusCode != StatusCode.ResourceExhausted)
        {
            return false;
        }

        if (ContainsConcurrentRequestMarker(exception.Status.Detail))
        {
            return true;
        }

        // Keys ending in -bin carry binary values in gRPC; this one holds a serialized
        // google.rpc.Status.
        var statusDetails = exception.Trailers.Get(GrpcStatusDetailsKey);
        if (statusDetails == null)
        {
            return false;
        }

        try
        {
            // A malformed payload is caught below and treated as no match, so the method returns
            // false instead of throwing.
            var status = Google.Rpc.Status.Parser.ParseFrom(statusDetails.ValueBytes);
            foreach (var detail in status.Details)
            {
                // Detail types other than QuotaFailure and ErrorInfo are skipped.
                if (detail.Is(QuotaFailure.Descriptor))
                {
                    var quotaFailure = detail.Unpack<QuotaFailure>();
                    // One violation mentioning the marker in any of its four fields is enough.
                    if (quotaFailure.Violations.Any(violation =>
                            ContainsConcurrentRequestMarker(violation.Subject) ||
                            ContainsConcurrentRequestMarker(violation.Description) ||
                            ContainsConcurrentRequestMarker(violation.QuotaMetric) ||
                            ContainsConcurrentRequestMarker(violation.QuotaId)))
                    {
                        return true;
                    }
                }
                else if (detail.Is(ErrorInfo.Descriptor))
                {
                    var errorInfo = detail.Unpack<ErrorInfo>();
                    if (ContainsConcurrentRequestMarker(errorInfo.Reason) ||
                        errorInfo.Metadata.Any(metadata =>
                            ContainsConcurrentRequestMarker(metadata.Key) ||
                            ContainsConcurrentRequestMarker(metadata.Value)))
                    {
                        return true;
                    }
                }
            }
        }
        catch (InvalidProtocolBufferException)
        {
        }

        return false;
    }

    private static bool ContainsConcurrentRequestMarker(string value)
    {
        // Only letters and digits are kept, lowercased, so "Concurrent requests",
        // "CONCURRENT_REQUEST" and "concurrentRequests" all contain "concurrentrequest".
        var normalized = new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        return normalized.Contains("concurrentrequest", StringComparison.Ordinal);
    }
}

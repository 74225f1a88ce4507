/*
 * Turns a failed Google Ads HTTP reply into an exception that says what kind of failure it was and
 * whether retrying may help. Parse reads the JSON error body into a list of errors, then takes a
 * starting kind from the HTTP status and narrows it using the error codes it found. A body that
 * isn't JSON, or lacks the expected shape, still yields an exception, classified by status alone.
 */
using System.Net;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

/// <summary>
/// Code is either comma-joined "category:value" pairs or a top-level status string, and FieldPath
/// and Trigger hold the raw JSON text of the location and trigger.
/// </summary>
public sealed record GoogleAdsError(string Code, string Message, string? FieldPath, string? Trigger);

public sealed partial class GoogleAdsApiException : Exception
{
    public GoogleAdsErrorKind Kind { get; }
    public HttpStatusCode? HttpStatus { get; }
    public string? RequestId { get; }
    public IReadOnlyList<GoogleAdsError> Errors { get; }
    /// <summary>
    /// True only for transient failures and for quota failures whose every parsed error is a
    /// resource-exhausted code, or that have no parsed errors.
    /// </summary>
    public bool IsRetryable { get; }

    internal static GoogleAdsApiException Parse(HttpStatusCode status, string? requestId, string body)
    {
        var parsedErrors = new List<GoogleAdsError>();

        try
        {
            using var document = JsonDocument.Parse(body);
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("error", out var error)
                && error.ValueKind == JsonValueKind.Object)
            {
                if (error.TryGetProperty("details", out var details) && details.ValueKind == JsonValueKind.Array)
                {
                    foreach (var detail in details.EnumerateArray())
                    {
                        if (detail.ValueKind != JsonValueKind.Object)
                        {
                            continue;
                        }

                        // A request id passed in by the caller wins; otherwise the first detail
                        // that carries one supplies it.
                        requestId ??= Text(detail, "requestId");
                        if (detail.TryGetProperty("errors", out var errors) && errors.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var item in errors.EnumerateArray())
                            {
                                if (item.ValueKind != JsonValueKind.Object)
                                {
                                    continue;
                                }

                                // Each errorCode member becomes "name:value", e.g.
                                // {"quotaError":"RESOURCE_EXHAUSTED"} gives
                                // "quotaError:RESOURCE_EXHAUSTED", and the classification below
                                // matches on these prefixes.
                                string code = item.TryGetProperty("errorCode", out var errorCode) && errorCode.ValueKind == JsonValueKind.Object
                                    ? string.Join(",", errorCode.EnumerateObject().Select(x => $"{x.Name}:{x.Value}"))
                                    : "UNKNOWN";

                                parsedErrors.Add(new GoogleAdsError(
                                    code,
                                    Text(item, "message") ?? "Google Ads request failed.",
                                    item.TryGetProperty("location", out var location) ? location.ToString() : null,
                                    item.TryGetProperty("trigger", out var trigger) ? trigger.ToString() : null));
                            }
                        }
                    }
                }

                // When the details yield nothing, the top-level status and message stand in, so a
                // well-formed error object always produces at least one entry.
                if (parsedErrors.Count == 0)
                {
                    parsedErrors.Add(new GoogleAdsError(
                        Text(error, "status") ?? "UNKNOWN",
                        Text(error, "message") ?? "Google Ads request failed.",
                        null,
                        null));
                }
            }
        }
        catch (JsonException)
        {
            // Fall back to status-based classification below.
        }

        // The status gives the starting kind, and any status not listed, such as 400 or 404,
        // counts as a plain request error.
        var kind = status switch
        {
            HttpStatusCode.Unauthorized => GoogleAdsErrorKind.Authentication,
            HttpStatusCode.Forbidden => GoogleAdsErrorKind.Authorization,
            HttpStatusCode.TooManyRequests => GoogleAdsErrorKind.Quota,
            HttpStatusCode.RequestTimeout or HttpStatusCode.InternalServerError
                or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable
                or HttpStatusCode.GatewayTimeout => GoogleAdsErrorKind.Transient,
            _ => GoogleAdsErrorKind.Request
        };

        // Error codes override the status and are checked in this order, so a reply with both an
        // authentication and a quota error counts as Authentication; Transient needs every error
        // to end in TRANSIENT_ERROR.
        if (parsedErrors.Any(x => x.Code.Contains("authenticationError:", StringComparison.Ordinal)))
            kind = GoogleAdsErrorKind.Authentication;
        else if (parsedErrors.Any(x => x.Code.Contains("authorizationError:", StringComparison.Ordinal)))
            kind = GoogleAdsErrorKind.Authorization;
        else if (parsedErrors.Any(x => x.Code.Contains("queryError:", StringComparison.Ordinal)))
            kind = GoogleAdsErrorKind.Query;
        else if (parsedErrors.Any(x => x.Code.Contains("quotaError:", StringComparison.Ordinal)))
            kind = GoogleAdsErrorKind.Quota;
        else if (parsedErrors.Count > 0 && parsedErrors.All(x => x.Code.EndsWith(":TRANSIENT_ERROR", StringComparison.Ordinal)))
            kind = GoogleAdsErrorKind.Transient;

        // Quota is retryable only when no errors were parsed or all are resource-exhausted codes;
        // e.g. a 429 with a non-JSON body has zero errors and so is retryable.
        bool quota = kind == GoogleAdsErrorKind.Quota
            && (parsedErrors.Count == 0 || parsedErrors.All(x
                => x.Code is "RESOURCE_EXHAUSTED" or "quotaError:RESOURCE_EXHAUSTED" or "quotaError:RESOURCE_TEMPORARILY_EXHAUSTED"));

        return new GoogleAdsApiException(kind, status, requestId, parsedErrors, kind == GoogleAdsErrorKind.Transient || quota);
    }

    /// <summary>
    /// Returns the property's string value, or null when the element isn't an object, the property
    /// is absent or its value isn't a JSON string.
    /// </summary>
    private static string? Text(JsonElement element, string name)
        => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}

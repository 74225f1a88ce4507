/*
 * The constructor the two callers use (Parse and the token provider). The message names the kind
 * and the first parsed error, so a log line says what went wrong without the error list.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

public sealed partial class GoogleAdsApiException
{
    internal GoogleAdsApiException(GoogleAdsErrorKind kind, HttpStatusCode? httpStatus, string? requestId, IReadOnlyList<GoogleAdsError> errors, bool isRetryable)
        : base($"Google Ads request failed ({kind}{(httpStatus is null ? string.Empty : $", HTTP {(int)httpStatus}")}): {errors.FirstOrDefault()?.Message ?? "no error details"}")
    {
        Kind = kind;
        HttpStatus = httpStatus;
        RequestId = requestId;
        Errors = errors;
        IsRetryable = isRetryable;
    }
}

/*
 * Converts OpenAI response metadata into the assistant's own models: token usage from the response
 * body and rate-limit state from the response headers. Counts must be plain non-negative numbers.
 * Reset times are compound durations converted to milliseconds.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Services
{
    internal static class OpenAiChatMetadata
    {
        // All token counts must be non-negative; optional auxiliary counts are omitted when invalid.
        public static AiChatUsage? GetUsage(OpenAiResponseUsage? usage) =>
            usage is { InputTokens: >= 0, OutputTokens: >= 0, TotalTokens: >= 0 }
                ? new AiChatUsage
                {
                    InputTokens = usage.InputTokens!.Value,
                    OutputTokens = usage.OutputTokens!.Value,
                    TotalTokens = usage.TotalTokens!.Value,
                    CachedInputTokens = usage.InputDetails?.CachedTokens is >= 0 ? usage.InputDetails.CachedTokens : null,
                    ReasoningOutputTokens = usage.OutputDetails?.ReasoningTokens is >= 0 ? usage.OutputDetails.ReasoningTokens : null,
                }
                : null;

        /// <summary>
        /// All four headers must be present once and parse cleanly. Otherwise the result is null
        /// rather than a partial RateLimit.
        /// </summary>
        public static RateLimit? GetRateLimit(HttpResponseHeaders headers)
        {
            if (!TryGetCount(headers, "x-ratelimit-remaining-requests", out var remainingRequests) ||
                !TryGetCount(headers, "x-ratelimit-remaining-tokens", out var remainingTokens) ||
                !TryGetDuration(headers, "x-ratelimit-reset-requests", out var resetRequests) ||
                !TryGetDuration(headers, "x-ratelimit-reset-tokens", out var resetTokens))
            {
                return null;
            }

            return new RateLimit
            {
                RemainingRequests = remainingRequests,
                RemainingTokens = remainingTokens,
                ResetRequests = resetRequests,
                ResetTokens = resetTokens
            };
        }

        private static bool TryGetCount(HttpResponseHeaders headers, string name, out double count)
        {
            // NumberStyles.None accepts digits only, with no sign, decimal point, whitespace or
            // exponent. So "4999" parses, but "49.5" and "-1" fail. IsFinite rejects digit strings
            // too long to fit a finite double.
            count = 0;
            return
                TryGetHeader(headers, name, out var value) &&
                double.TryParse(
                    value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out count) &&
                double.IsFinite(count) &&
                count >= 0;
        }

        // Accepts only OpenAI's documented compound duration format, e.g. `13.966s` or
        // `1m0s`. Hours and days remain valid for generic rate-limit headers.
        private static bool TryGetDuration(HttpResponseHeaders headers, string name, out double milliseconds)
        {
            milliseconds = 0;
            if (!TryGetHeader(headers, name, out var value))
            {
                return false;
            }

            // The \G anchor makes each match start where the previous one ended, so matching stops
            // at the first character that does not fit. parsedLength then exposes the leftover.
            // For example, "1m0s" gives 60000 + 0 = 60000 ms with length 4, while "1m x" stops
            // after 2 of its 4 characters and fails.
            var parsedLength = 0;
            foreach (Match match in Regex.Matches(
                         value,
                         @"\G(\d+(?:\.\d+)?)(ms|s|m|h|d)",
                         RegexOptions.CultureInvariant))
            {
                // "ms" is listed before "m", so "500ms" reads as 500 milliseconds. The decimal
                // part allows values such as "13.966s", which becomes 13966 ms.
                if (!double.TryParse(
                        match.Groups[1].Value,
                        NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture,
                        out var amount))
                {
                    return false;
                }

                var unitMilliseconds = match.Groups[2].Value switch
                {
                    "ms" => 1.0,
                    "s" => 1_000.0,
                    "m" => 60_000.0,
                    "h" => 3_600_000.0,
                    "d" => 86_400_000.0,
                    _ => 0.0
                };
                milliseconds += amount * unitMilliseconds;
                parsedLength += match.Length;
            }

            // parsedLength > 0 rejects a value with no match at all. IsFinite guards against a sum
            // that overflows.
            return parsedLength > 0 && parsedLength == value.Length && double.IsFinite(milliseconds);
        }

        private static bool TryGetHeader(
            HttpResponseHeaders headers,
            string name,
            out string value)
        {
            value = string.Empty;
            if (!headers.TryGetValues(name, out var values))
            {
                return false;
            }

            // A header repeated in the response yields several values and is rejected. After
            // trimming, a whitespace-only value is rejected too.
            var valueArray = System.Linq.Enumerable.ToArray(values);
            if (valueArray.Length != 1)
            {
                return false;
            }

            value = valueArray[0].Trim();
            return value.Length > 0;
        }
    }
}

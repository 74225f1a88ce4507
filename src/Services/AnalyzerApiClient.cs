/*
 * Sends Analyzer API requests and retries temporary failures, building a fresh request and
 * base-class HttpClient for every attempt. Each attempt reads the whole body and returns it as an
 * AnalyzerResponse. For 408, 429 or 5xx with attempts left, it logs the failure and waits before
 * looping. The final attempt returns whatever status arrived, so failures reach the caller, who
 * checks them with EnsureSuccessStatusCode.
 */
using System.Net;
using System.Net.Http;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.Services;

internal sealed class AnalyzerApiClient : ApiServiceBase, IAnalyzerApiClient
{
    const int FirstRetryDelayMilliseconds = 100;

    ILogger<AnalyzerApiClient> logger;

    public AnalyzerApiClient(
        DorvatixOptions options,
        AiAssistantHttpClientFactory httpClientFactory,
        ILocalizationService localizationService,
        ILogger<AnalyzerApiClient> logger) : base(options, httpClientFactory, localizationService)
    {
        this.logger = logger;
    }

    public async Task<AnalyzerResponse> SendAsync(
        HttpMethod method,
        string path,
        object? payload = null,
        AnalyzerRequestOptions? requestOptions = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(method);
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("An Analyzer request path is required.", nameof(path));
        }

        requestOptions ??= new AnalyzerRequestOptions();
        // MaxAttempts counts total tries, not retries, so 1 means a single try with no retry.
        if (requestOptions.MaxAttempts < 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(requestOptions),
                "Analyzer request MaxAttempts must be greater than zero.");
        }

        if (requestOptions.Timeout is { } requestTimeout && requestTimeout <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(
                nameof(requestOptions),
                "Analyzer request Timeout must be greater than zero.");
        }

        for (var attempt = 0; attempt < requestOptions.MaxAttempts; attempt += 1)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // An HttpRequestMessage cannot be sent twice, so a new one is built and the payload
            // serialized again on each attempt.
            using var request = new HttpRequestMessage(method, path)
            {
                Content = payload is null ? null : payload.CreateJsonContent()
            };
            // The client is disposed at the end of the iteration, so the Timeout set here applies
            // to this attempt only.
            using var client = GetAnalyzerHttpClient();
            if (requestOptions.Timeout is { } timeout)
            {
                client.Timeout = timeout;
            }

            try
            {
                using var response = await client.SendAsync(
                    request,
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);
                var body = await response.Content.ReadAsStringAsync(cancellationToken);
                // On the last attempt a transient status is not retried and falls through to be
                // returned.
                if (IsTransient(response.StatusCode) && attempt < requestOptions.MaxAttempts - 1)
                {
                    logger.LogWarning(
                        "Transient Analyzer response while calling {Path}: HTTP {StatusCode}. Retrying attempt {Attempt}.",
                        path,
                        (int)response.StatusCode,
                        attempt + 2);
                    await DelayBeforeRetryAsync(attempt, cancellationToken);
                    continue;
                }

                return new AnalyzerResponse(response.StatusCode, body);
            }
            catch (OperationCanceledException)
                when (!cancellationToken.IsCancellationRequested && attempt < requestOptions.MaxAttempts - 1)
            {
                // A client Timeout surfaces as OperationCanceledException while the caller's token
                // stays uncancelled. When the caller cancelled, or this is the last attempt, the
                // filter rejects the exception and it propagates.
                logger.LogWarning(
                    "Analyzer request to {Path} timed out. Retrying attempt {Attempt}.",
                    path,
                    attempt + 2);
                await DelayBeforeRetryAsync(attempt, cancellationToken);
            }
        }

        // Every final attempt either returns or throws, so the loop never ends here.
        throw new InvalidOperationException("Analyzer request retry loop completed unexpectedly.");
    }

    static bool IsTransient(HttpStatusCode statusCode)
    {
        return statusCode is HttpStatusCode.RequestTimeout
            or HttpStatusCode.TooManyRequests
            || (int)statusCode >= 500;
    }

    /// <summary>
    /// The delay grows linearly: 100 ms before the second attempt, 200 ms before the third, 300 ms
    /// before the fourth.
    /// </summary>
    static Task DelayBeforeRetryAsync(int attempt, CancellationToken cancellationToken)
    {
        return Task.Delay(
            TimeSpan.FromMilliseconds(FirstRetryDelayMilliseconds * (attempt + 1)),
            cancellationToken);
    }
}

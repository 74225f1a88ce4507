/*
 * Calls the Google Ads REST API (base address and version from GoogleAdsApiOptions). Every request
 * carries a service-account bearer token for the context's client email, the developer token and,
 * when set, the login and linked customer ids. A failed reply becomes a GoogleAdsApiException;
 * retryable ones are tried again up to MaxRetries times with a doubling delay, and a request that
 * outlasts Timeout fails as a retryable Timeout. Search follows nextPageToken until the last page.
 */
using System.Net;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Extensions.Options;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

internal sealed class GoogleAdsRestClient(
    HttpClient httpClient,
    IOptions<GoogleAdsApiOptions> options,
    IGoogleAdsAccessTokenProvider accessTokenProvider,
    IGoogleAdsDeveloperTokenProvider developerTokenProvider) : IGoogleAdsRestClient
{
    /// <summary>
    /// Options are read once here, so ApiVersion, Timeout, MaxRetries and RetryBaseDelay stay fixed
    /// for the life of this client instance.
    /// </summary>
    private readonly GoogleAdsApiOptions _options = options.Value;

    public async Task<JsonElement> GenerateKeywordHistoricalMetricsAsync(GoogleAdsRequestContext context, string customerId, JsonElement request, CancellationToken cancellationToken = default)
        => await SendAsync(context, HttpMethod.Post, $"customers/{customerId}:generateKeywordHistoricalMetrics", request, cancellationToken);

    public async IAsyncEnumerable<JsonElement> SearchAsync(GoogleAdsRequestContext context, string customerId, string query, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Starts with no token, so the first page request carries pageToken as null; each later
        // request sends the token of the page before.
        string? pageToken = null;
        do
        {
            var page = await SendAsync(context, HttpMethod.Post, $"customers/{customerId}/googleAds:search", new { query, pageToken }, cancellationToken);
            // A page without a results array yields nothing, but its nextPageToken is still
            // followed.
            if (page.TryGetProperty("results", out var results) && results.ValueKind == JsonValueKind.Array)
            {
                foreach (var row in results.EnumerateArray())
                {
                    // Rows stream out page by page, so a failure on a later page surfaces after
                    // earlier rows were already yielded.
                    yield return row;
                }
            }

            pageToken = page.TryGetProperty("nextPageToken", out var next) && next.ValueKind == JsonValueKind.String ? next.GetString() : null;
        }
        while (!string.IsNullOrEmpty(pageToken));
    }

    public async Task<IReadOnlyList<string>> ListAccessibleCustomersAsync(GoogleAdsRequestContext context, CancellationToken cancellationToken = default)
    {
        var response = await SendAsync(context, HttpMethod.Get, "customers:listAccessibleCustomers", null, cancellationToken);
        // Returns resource names as sent, not reduced to ids; a null entry becomes an empty
        // string, and a reply without the array gives an empty list.
        return response.TryGetProperty("resourceNames", out var names) && names.ValueKind == JsonValueKind.Array
            ? names.EnumerateArray().Select(x => x.GetString() ?? string.Empty).ToList()
            : [];
    }

    private async Task<JsonElement> SendAsync(GoogleAdsRequestContext context, HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        // attempt 0 is the first send, so MaxRetries 3 allows four sends; non-retryable errors, or
        // any error once attempt reaches MaxRetries, propagate to the caller.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return await SendOnceAsync(context, method, path, body, cancellationToken);
            }
            catch (GoogleAdsApiException exception) when (exception.IsRetryable && attempt < _options.MaxRetries)
            {
                // Waits RetryBaseDelay times 2^attempt, e.g. 1 s, 2 s, then 4 s for a one-second
                // base; cancelling the caller's token ends the wait and the retries.
                await Task.Delay(_options.RetryBaseDelay * Math.Pow(2, attempt), cancellationToken);
            }
        }
    }

    private async Task<JsonElement> SendOnceAsync(GoogleAdsRequestContext context, HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        // The relative path resolves against the client's BaseAddress by standard URI rules, so a
        // path segment in BaseUrl is kept only when it ends with a slash.
        using var request = new HttpRequestMessage(method, $"{_options.ApiVersion}/{path}");
        // Both tokens are asked for on every attempt, so each retry gets whatever the providers
        // hand out at that moment.
        request.Headers.Authorization = new("Bearer", await accessTokenProvider.GetAccessTokenAsync(context.ClientEmail, cancellationToken));
        request.Headers.Add("developer-token", await developerTokenProvider.GetAsync(cancellationToken));
        if (!string.IsNullOrWhiteSpace(context.LoginCustomerId))
        {
            request.Headers.Add("login-customer-id", context.LoginCustomerId);
        }

        if (!string.IsNullOrWhiteSpace(context.LinkedCustomerId))
        {
            request.Headers.Add("linked-customer-id", context.LinkedCustomerId);
        }

        if (body is not null)
        {
            request.Content = JsonContent.Create(body, options: new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }

        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // Fires on the caller's cancellation or after the per-request Timeout.
        timeout.CancelAfter(_options.Timeout);
        HttpResponseMessage response;
        try
        {
            response = await httpClient.SendAsync(request, timeout.Token);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // Only a cancellation the caller did not ask for, that is the timeout, becomes a
            // retryable Timeout; a caller cancellation propagates as it is.
            throw new GoogleAdsApiException(GoogleAdsErrorKind.Timeout, null, null, [], true);
        }
        catch (HttpRequestException)
        {
            // Network-level failures carry no status or request id and are always retried as
            // Transient.
            throw new GoogleAdsApiException(GoogleAdsErrorKind.Transient, null, null, [], true);
        }

        using (response)
        {
            // Read with the caller's token only; by default HttpClient.SendAsync has already
            // buffered the body under the timeout.
            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                var requestId = response.Headers.TryGetValues("request-id", out var values) ? values.FirstOrDefault() : null;
                throw GoogleAdsApiException.Parse(response.StatusCode, requestId, content);
            }

            // A blank success body parses as {}, so every TryGetProperty on it fails; Clone keeps
            // the element usable after the document is disposed.
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(content) ? "{}" : content);
            return document.RootElement.Clone();
        }
    }
}

/*
 * Classifies a URL as Ok, Redirect, Broken, Timeout or Unknown by sending an HTTP request and
 * mapping the response code by range. CheckAsync sends a GET directly, with no throttling.
 * CheckUsingHeadAsync first tries a HEAD request under a semaphore that limits concurrent checks.
 * It falls back to GET when the server answers 405 or the request fails. Request failures and
 * timeouts become results instead of exceptions. Each instance owns its HttpClient, and the
 * configured timeout applies to every request.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links;

internal class LinkStatusChecker
{
   /// <summary>
   /// One client per instance, reused for all requests, with the timeout from the constructor.
   /// </summary>
   private readonly HttpClient _httpClient;
    private readonly SemaphoreSlim _throttle;

    /// <summary>
    /// The defaults allow 8 concurrent HEAD checks and give each request 5 seconds.
    /// </summary>
    public LinkStatusChecker(int maxConcurrency = 8, int timeoutSeconds = 5)
    {
        _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(timeoutSeconds)
        };

        // Throttle concurrent web requests to avoid flooding the network or hitting rate limits
        _throttle = new SemaphoreSlim(maxConcurrency);
    }

    /// <summary>
    /// Checks a URL by sending an HTTP GET request to determine the status.
    /// </summary>
    /// <param name="url">The URL to check.</param>
    /// <param name="cancellationToken">
    /// An optional cancellation token to cancel the operation. If not specified, the operation
    /// will not be cancelled.
    /// </param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains 
    /// a <see cref="LinkCheckResult"/> that indicates the status of the URL and optional details 
    /// such as the HTTP status code.
    /// </returns>
    public Task<LinkCheckResult> CheckAsync(Uri url, CancellationToken cancellationToken = default)
    {
        // Sends a GET only, so it does not wait on the semaphore.
        return CheckUsingGet(url, cancellationToken);
    }

    public async Task<LinkCheckResult> CheckUsingHeadAsync(Uri url, CancellationToken cancellationToken = default)
    {
        // The wait happens before the try block, so a cancelled wait throws to the caller without
        // releasing a slot it never took.
        await _throttle.WaitAsync(cancellationToken);

        try
        {
            using var headRequest = new HttpRequestMessage(HttpMethod.Head, url);
            // Returns as soon as the headers arrive, so no body is read; the response is disposed
            // when the scope ends.
            using var response = await _httpClient.SendAsync(headRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // A 405 triggers a retry with GET, and the semaphore slot stays held until that GET
            // finishes.
            if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
                return await CheckUsingGet(url, cancellationToken);
            }

            return MapResponse(url, response);
        }
        catch (HttpRequestException ex)
        {
            // Possibly DNS, SSL, or connection error
            return await CheckUsingGet(url, cancellationToken);
        }
        catch (TaskCanceledException)
        {
            // HttpClient raises this for both its own timeout and caller cancellation, so a
            // cancelled check is also reported as Timeout.
            return new LinkCheckResult(url, LinkStatus.Timeout, null);
        }
        catch (Exception ex)
        {
            // Any other failure is reported as Unknown with no status code.
            return new LinkCheckResult(url, LinkStatus.Unknown, null);
        }
        finally
        {
            // Runs once per successful wait, after any fallback GET has completed.
            _throttle.Release();
        }
    }

    /// <summary>
    /// Not throttled by itself; when reached from the HEAD path, it runs inside the caller's slot.
    /// </summary>
    private async Task<LinkCheckResult> CheckUsingGet(Uri url, CancellationToken cancellationToken)
    {
        try
        {
            using var getRequest = new HttpRequestMessage(HttpMethod.Get, url);
            using var response = await _httpClient.SendAsync(getRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            return MapResponse(url, response);
        }
        catch (TaskCanceledException)
        {
            return new LinkCheckResult(url, LinkStatus.Timeout, null);
        }
        catch
        {
            // Every other failure maps to Unknown with no status code.
            return new LinkCheckResult(url, LinkStatus.Unknown, null);
        }
    }

    private static LinkCheckResult MapResponse(Uri url, HttpResponseMessage response)
    {
        // For example, 204 maps to Ok, 301 to Redirect, 404 and 503 to Broken, and 102 to Unknown
        // with its code kept.
        var code = (int)response.StatusCode;

        if (code is >= 200 and < 300)
        {
            return new LinkCheckResult(url, LinkStatus.Ok, response.StatusCode);
        }

        // The default handler follows redirects itself, so a 3xx code reaches this point only when
        // a redirect was not followed.
        if (code is >= 300 and < 400)
        {
            return new LinkCheckResult(url, LinkStatus.Redirect, response.StatusCode);
        }

        if (code is >= 400 and < 600)
        {
            return new LinkCheckResult(url, LinkStatus.Broken, response.StatusCode);
        }

        return new LinkCheckResult(url, LinkStatus.Unknown, response.StatusCode);
    }
}

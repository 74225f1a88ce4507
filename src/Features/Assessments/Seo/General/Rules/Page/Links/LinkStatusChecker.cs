/*
 * Requests a URL and classifies the HTTP status: 2xx is Ok, 3xx is Redirect, 4xx and 5xx are
 * Broken, and anything else is Unknown. CheckAsync always uses GET. CheckUsingHeadAsync tries HEAD
 * first under a concurrency limit and falls back to GET when the server answers 405 or the request
 * fails. Timeouts map to Timeout and other request exceptions map to Unknown, so request failures
 * come back as results. One HttpClient with a fixed timeout serves every call on an instance.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links;

/// <summary>
/// Immutable outcome of one check. HttpStatusCode is null when no response arrived, as after a
/// timeout or an exception.
/// </summary>
internal sealed class LinkCheckResult
{
    public LinkCheckResult(Uri url, LinkStatus status, HttpStatusCode? httpStatusCode)
    {
        Url = url;
        Status = status;
        HttpStatusCode = httpStatusCode;
    }

    public Uri Url { get; }
    public LinkStatus Status { get; }
    public HttpStatusCode? HttpStatusCode { get; }
}

internal class LinkStatusChecker
{
    private readonly HttpClient _httpClient;
    private readonly SemaphoreSlim _throttle;

    /// <summary>
    /// maxConcurrency sets the number of semaphore slots that CheckUsingHeadAsync waits on.
    /// timeoutSeconds applies to each request, and HttpClient reports an expired timeout as
    /// TaskCanceledException.
    /// </summary>
    public LinkStatusChecker(int maxConcurrency = 8, int timeoutSeconds = 5)
    {
        _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(timeoutSeconds)
        };

        _throttle = new SemaphoreSlim(maxConcurrency);
    }

    public Task<LinkCheckResult> CheckAsync(Uri url, CancellationToken cancellationToken = default) => CheckUsingGet(url, cancellationToken);

    public async Task<LinkCheckResult> CheckUsingHeadAsync(Uri url, CancellationToken cancellationToken = default)
    {
        // The wait happens before the try, so a cancelled wait never reaches the finally and never
        // releases a slot it did not take.
        await _throttle.WaitAsync(cancellationToken);

        try
        {
            using var headRequest = new HttpRequestMessage(HttpMethod.Head, url);
            // ResponseHeadersRead returns as soon as the headers arrive, because only the status
            // code is needed.
            var headResponse = await _httpClient.SendAsync(
                headRequest,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken);

            // A 405 answer means the server refuses HEAD, so the same URL is retried with GET.
            if (headResponse.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
                return await CheckUsingGet(url, cancellationToken);
            }

            return MapResponse(url, headResponse);
        }
        catch (HttpRequestException)
        {
            // A network or protocol failure on HEAD gets one GET attempt, and the GET path maps
            // its own exceptions.
            return await CheckUsingGet(url, cancellationToken);
        }
        catch (TaskCanceledException)
        {
            return new LinkCheckResult(url, LinkStatus.Timeout, null);
        }
        catch
        {
            return new LinkCheckResult(url, LinkStatus.Unknown, null);
        }
        finally
        {
            // The slot is released on every exit, including after a GET fallback, which runs while
            // the slot is still held.
            _throttle.Release();
        }
    }

    private async Task<LinkCheckResult> CheckUsingGet(Uri url, CancellationToken cancellationToken)
    {
        try
        {
            // GET is used with ResponseHeadersRead, so the body is not buffered before the status
            // is mapped.
            using var getRequest = new HttpRequestMessage(HttpMethod.Get, url);

            using var getResponse = await _httpClient.SendAsync(
                getRequest,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken);

            return MapResponse(url, getResponse);
        }
        catch (TaskCanceledException)
        {
            return new LinkCheckResult(url, LinkStatus.Timeout, null);
        }
        catch
        {
            return new LinkCheckResult(url, LinkStatus.Unknown, null);
        }
    }

    /// <summary>
    /// Example: 204 maps to Ok, 301 to Redirect, 404 or 503 to Broken, and 101 to Unknown; the
    /// status code is kept in every case.
    /// </summary>
    private static LinkCheckResult MapResponse(Uri url, HttpResponseMessage response)
    {
        int code = (int)response.StatusCode;

        if (code >= 200 && code < 300)
            return new LinkCheckResult(url, LinkStatus.Ok, response.StatusCode);

        if (code >= 300 && code < 400)
            return new LinkCheckResult(url, LinkStatus.Redirect, response.StatusCode);

        if (code >= 400 && code < 600)
            return new LinkCheckResult(url, LinkStatus.Broken, response.StatusCode);

        return new LinkCheckResult(url, LinkStatus.Unknown, response.StatusCode);
    }
}

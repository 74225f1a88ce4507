/*
 * Drives GoogleAdsRestClient through a message handler that plays back replies in order and
 * records every request, so each test can check both what the client returned and what it sent.
 * Search is checked for paging and headers, and ListAccessibleCustomersAsync for which failures
 * are retried and which throw a classified error. The retry delay is zero, so retried cases finish
 * at once.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;
using Microsoft.Extensions.Options;

namespace Dorvatix.CMS.AiAssistant.Tests.Google;

/// <summary>
/// The Ads REST client's paging, headers and retry rules, against replies given in the test.
/// </summary>
public class GoogleAdsRestClientTests
{
    [Fact]
    public async Task Search_follows_the_page_token_and_sends_the_tokens_and_login_customer()
    {
        // The first page carries nextPageToken p2 and the second none, which ends the paging after
        // two requests.
        var handler = new ReplyHandler(
            (HttpStatusCode.OK, """{"results":[{"customer":{"id":"1"}}],"nextPageToken":"p2"}"""),
            (HttpStatusCode.OK, """{"results":[{"customer":{"id":"2"}}]}"""));

        // The login customer 111 travels as a header, while customer 222 is placed in the request
        // path.
        var rows = await Client(handler).SearchAsync(new("a@example.com", "111"), "222", "SELECT customer.id FROM customer").ToListAsync();

        Assert.Equal(["1", "2"], rows.Select(x => x.GetProperty("customer").GetProperty("id").GetString()));
        // The first search body has a null pageToken, and the second repeats p2 from the first
        // reply.
        Assert.Equal([null, "p2"], handler.Bodies.Select(x => JsonDocument.Parse(x).RootElement.GetProperty("pageToken").GetString()));
        var last = handler.Requests[^1];
        Assert.Equal("http://ads.test/v25/customers/222/googleAds:search", last.RequestUri!.ToString());
        Assert.Equal(("Bearer", "access-token"), (last.Headers.Authorization!.Scheme, last.Headers.Authorization.Parameter));
        Assert.Equal(["developer-token", "111"], [last.Headers.GetValues("developer-token").Single(), last.Headers.GetValues("login-customer-id").Single()]);
    }

    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, """{"error":{"details":[{"errors":[{"errorCode":{"quotaError":"RESOURCE_EXHAUSTED"}}]}]}}""", null)]
    [InlineData(HttpStatusCode.ServiceUnavailable, "not json", null)]
    [InlineData(HttpStatusCode.Forbidden, """{"error":{"details":[{"errors":[{"errorCode":{"authorizationError":"USER_PERMISSION_DENIED"}}]}]}}""", GoogleAdsErrorKind.Authorization)]
    [InlineData(HttpStatusCode.BadRequest, """{"error":{"details":[{"errors":[{"errorCode":{"queryError":"UNRECOGNIZED_FIELD"}}]}]}}""", GoogleAdsErrorKind.Query)]
    public async Task Quota_and_transient_failures_are_tried_again_others_fail_at_once(HttpStatusCode status, string body, GoogleAdsErrorKind? failure)
    {
        // Each case fails once, then succeeds with one resource name, so the request count tells
        // whether a retry happened.
        var handler = new ReplyHandler((status, body), (HttpStatusCode.OK, """{"resourceNames":["customers/123"]}"""));
        var call = () => Client(handler).ListAccessibleCustomersAsync(new("a@example.com"));

        // No expected kind means a retry: a 429 quota error and a 503 whose body is not even JSON
        // both reach the second reply. A 403 authorization error and a 400 query error throw on
        // the first reply with the matching kind.
        if (failure is null)
        {
            Assert.Equal(["customers/123"], await call());
            Assert.Equal(2, handler.Requests.Count);
        }
        else
        {
            Assert.Equal(failure, (await Assert.ThrowsAsync<GoogleAdsApiException>(call)).Kind);
            Assert.Single(handler.Requests);
        }
    }

    /// <summary>
    /// A new Tokens object fills each token provider slot, and a zero RetryBaseDelay removes the
    /// wait between attempts.
    /// </summary>
    private static GoogleAdsRestClient Client(ReplyHandler handler) => new(
        new HttpClient(handler) { BaseAddress = new Uri("http://ads.test/") },
        Options.Create(new GoogleAdsApiOptions { RetryBaseDelay = TimeSpan.Zero }),
        new Tokens(),
        new Tokens());

    private sealed class Tokens : IGoogleAdsAccessTokenProvider, IGoogleAdsDeveloperTokenProvider
    {
        public ValueTask<string> GetAccessTokenAsync(string clientEmail, CancellationToken cancellationToken = default) => ValueTask.FromResult("access-token");
        public Task<string> GetAsync(CancellationToken cancellationToken = default) => Task.FromResult("developer-token");
    }

    /// <summary>Answers with the given replies in turn, keeping each request and its body.</summary>
    private sealed class ReplyHandler(params (HttpStatusCode Status, string Body)[] replies) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = [];
        public List<string> Bodies { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            Bodies.Add(request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken));
            // The reply is picked after the request is counted, so the first request gets the
            // first reply. A request beyond the given replies throws IndexOutOfRangeException.
            var (status, body) = replies[Requests.Count - 1];
            return new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        }
    }
}

/*
 * Turns a chat tool call about the page being edited into a GA4 insights query and returns the
 * result as a JSON string for the assistant. Each public Execute method follows the same order: it
 * parses and validates the arguments, resolves the current page through the identity resolver,
 * calls the matching insights service method and serializes the response. Validation runs before
 * page resolution, so bad arguments never cause an identity lookup. Each query carries the page's
 * content id and language plus the chat context's site definition id. Any failure the code detects
 * comes back as an error JSON string instead of data.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal sealed class PageGa4InsightsChatService
{
    private readonly IPageGa4InsightsService insightsService;
    private readonly Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity.IPageIdentityResolver identityService;
    /// <summary>
    /// Upper bound for the optional limit argument, checked by IsValidLimit. A request with limit
    /// 21 is rejected as invalid_arguments, not clamped to 20.
    /// </summary>
    private const int MaximumResultLimit = 20;

    public PageGa4InsightsChatService(
        IPageGa4InsightsService insightsService,
        Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity.IPageIdentityResolver identityService)
    {
        this.insightsService = insightsService;
        this.identityService = identityService;
    }

    public async Task<string> ExecuteAudienceOverviewAsync(ChatToolExecutionContext context, JsonElement argumentsJson, CancellationToken cancellationToken)
    {
        // The parse check and the period check share one error code, so the caller cannot tell
        // malformed JSON from an unknown period. The raw period string is echoed back in the
        // reply, while the parsed value goes to the service.
        if (!Ga4ChatJson.TryParseArguments<PageGa4PeriodArguments>(argumentsJson, out var arguments) || !Ga4ChatPeriodParser.TryParse(arguments.Period, out var period)) return ChatToolJson.Error("invalid_arguments");
        var (page, pageError) = await GetCurrentPageAsync(context, cancellationToken);
        if (page is null) return ChatToolJson.Error(pageError);
        // The site definition id comes from the chat context rather than from the page identity,
        // which carries only a content reference and a language.
        var response = await insightsService.GetAudienceOverviewAsync(new GetPageAudienceOverviewInput { ContentId = page.ContentId, Language = page.Language, ExpectedSiteDefinitionId = context.SiteDefinitionId, Period = period }, cancellationToken);
        return SerializeResponse(arguments.Period, response.IsSuccess, response.Message, response.Data);
    }

    public async Task<string> ExecuteAudienceBreakdownAsync(ChatToolExecutionContext context, JsonElement argumentsJson, CancellationToken cancellationToken)
    {
        // Dimension must match an entry of AudienceBreakdownDimensions under ordinal comparison,
        // so case differences fail. A missing dimension stays an empty string and also fails.
        if (!Ga4ChatJson.TryParseArguments<PageGa4AudienceBreakdownArguments>(argumentsJson, out var arguments) || !Ga4ChatPeriodParser.TryParse(arguments.Period, out var period) || !Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.GoogleAnalyticsConstants.Dimensions.AudienceBreakdownDimensions.Contains(arguments.Dimension, StringComparer.Ordinal) || !IsValidLimit(arguments.Limit)) return ChatToolJson.Error("invalid_arguments");
        var (page, pageError) = await GetCurrentPageAsync(context, cancellationToken);
        if (page is null) return ChatToolJson.Error(pageError);
        // Limit falls back to 5 when omitted. The check above already guarantees that any supplied
        // value lies between 1 and 20.
        var response = await insightsService.GetAudienceBreakdownAsync(new GetPageAudienceBreakdownInput { ContentId = page.ContentId, Language = page.Language, ExpectedSiteDefinitionId = context.SiteDefinitionId, Period = period, Dimension = arguments.Dimension, Limit = arguments.Limit ?? 5 }, cancellationToken);
        // The metadata object carries the dimension, the current and previous user totals and the
        // quota next to the item list.
        return SerializeListResponse(arguments.Period, response.IsSuccess, response.Message, response.Data, new { response.Dimension, response.CurrentTotalActiveUsers, response.PreviousTotalActiveUsers, response.PropertyQuota });
    }

    public async Task<string> ExecuteContentOverviewAsync(ChatToolExecutionContext context, JsonElement argumentsJson, CancellationToken cancellationToken)
    {
        if (!Ga4ChatJson.TryParseArguments<PageGa4PeriodArguments>(argumentsJson, out var arguments) || !Ga4ChatPeriodParser.TryParse(arguments.Period, out var period)) return ChatToolJson.Error("invalid_arguments");
        var (page, pageError) = await GetCurrentPageAsync(context, cancellationToken);
        if (page is null) return ChatToolJson.Error(pageError);
        var response = await insightsService.GetContentOverviewAsync(new GetPageGa4ContentOverviewInput { ContentId = page.ContentId, Language = page.Language, ExpectedSiteDefinitionId = context.SiteDefinitionId, Period = period }, cancellationToken);
        return SerializeResponse(arguments.Period, response.IsSuccess, response.Message, response.Data);
    }

    public async Task<string> ExecuteEventsAsync(ChatToolExecutionContext context, JsonElement argumentsJson, CancellationToken cancellationToken)
    {
        if (!Ga4ChatJson.TryParseArguments<PageGa4EventsArguments>(argumentsJson, out var arguments) || !Ga4ChatPeriodParser.TryParse(arguments.Period, out var period) || !IsValidLimit(arguments.Limit)) return ChatToolJson.Error("invalid_arguments");
        var (page, pageError) = await GetCurrentPageAsync(context, cancellationToken);
        if (page is null) return ChatToolJson.Error(pageError);
        // OnlyKeyEvent defaults to true, so only key events are returned unless the model
        // explicitly sends only_key_event as false.
        var response = await insightsService.GetContentEventsAsync(new GetPageContentEventsInput { ContentId = page.ContentId, Language = page.Language, ExpectedSiteDefinitionId = context.SiteDefinitionId, Period = period, OnlyKeyEvent = arguments.OnlyKeyEvent ?? true, Limit = arguments.Limit ?? 5 }, cancellationToken);
        return SerializeListResponse(arguments.Period, response.IsSuccess, response.Message, response.Data, new { response.OnlyKeyEvent, response.CountMetric, response.CurrentTotalCount, response.PreviousTotalCount, response.PropertyQuota });
    }

    public async Task<string> ExecuteLinksAsync(ChatToolExecutionContext context, JsonElement argumentsJson, CancellationToken cancellationToken)
    {
        if (!Ga4ChatJson.TryParseArguments<PageGa4PeriodAndLimitArguments>(argumentsJson, out var arguments) || !Ga4ChatPeriodParser.TryParse(arguments.Period, out var period) || !IsValidLimit(arguments.Limit)) return ChatToolJson.Error("invalid_arguments");
        var (page, pageError) = await GetCurrentPageAsync(context, cancellationToken);
        if (page is null) return ChatToolJson.Error(pageError);
        var response = await insightsService.GetContentLinksAsync(new GetPageContentLinksInput { ContentId = page.ContentId, Language = page.Language, ExpectedSiteDefinitionId = context.SiteDefinitionId, Period = period, Limit = arguments.Limit ?? 5 }, cancellationToken);
        return SerializeListResponse(arguments.Period, response.IsSuccess, response.Message, response.Data, new { response.CurrentTotalClicks, response.PreviousTotalClicks, response.PropertyQuota });
    }

    public async Task<string> ExecuteDownloadsAsync(ChatToolExecutionContext context, JsonElement argumentsJson, CancellationToken cancellationToken)
    {
        if (!Ga4ChatJson.TryParseArguments<PageGa4PeriodAndLimitArguments>(argumentsJson, out var arguments) || !Ga4ChatPeriodParser.TryParse(arguments.Period, out var period) || !IsValidLimit(arguments.Limit)) return ChatToolJson.Error("invalid_arguments");
        var (page, pageError) = await GetCurrentPageAsync(context, cancellationToken);
        if (page is null) return ChatToolJson.Error(pageError);
        var response = await insightsService.GetContentDownloadsAsync(new GetPageContentDownloadsInput { ContentId = page.ContentId, Language = page.Language, ExpectedSiteDefinitionId = context.SiteDefinitionId, Period = period, Limit = arguments.Limit ?? 5 }, cancellationToken);
        return SerializeListResponse(arguments.Period, response.IsSuccess, response.Message, response.Data, new { response.CurrentTotalDownloads, response.PreviousTotalDownloads, response.PropertyQuota });
    }

    /// <summary>
    /// Returns either a page or the resolver's error, never both. Any status other than exactly
    /// "success" counts as a failure, and the resolver's Error is passed through unchanged.
    /// </summary>
    private async Task<(PageGa4Page? Page, string? Error)> GetCurrentPageAsync(ChatToolExecutionContext context, CancellationToken cancellationToken)
    {
        var identity = await identityService.GetIdentityAsync(context, cancellationToken);
        // The content reference's string form serves as the ContentId for every insights query.
        return identity.Status != "success" ? (null, identity.Error) : (new PageGa4Page(identity.ContentReference.ToString(), identity.Language), null);
    }

    /// <summary>
    /// The pattern reads as null or (1 to 20) because "and" binds tighter than "or". For example,
    /// null passes, 0 fails, 20 passes and 21 fails.
    /// </summary>
    private static bool IsValidLimit(int? limit) => limit is null or >= 1 and <= MaximumResultLimit;

    /// <summary>
    /// The null-forgiving operator only silences the nullable warning, so a null Data is passed on
    /// as it is. A failure without a message falls back to "query_failed".
    /// </summary>
    private static string SerializeResponse<T>(string period, bool isSuccess, string? message, T? data) => isSuccess ? Ga4ChatJson.Success(period, data!) : ChatToolJson.Error(message ?? "query_failed");

    /// <summary>
    /// Wraps the list and metadata as { items, metadata }, the shape the list tools describe to the
    /// model.
    /// </summary>
    private static string SerializeListResponse<T>(string period, bool isSuccess, string? message, IEnumerable<T> items, object metadata) => isSuccess ? Ga4ChatJson.Success(period, new { items, metadata }) : ChatToolJson.Error(message ?? "query_failed");

    private sealed record PageGa4Page(string ContentId, string Language);
    /// <summary>
    /// Period defaults to an empty string, so a missing property reaches the period parser as empty
    /// rather than null. The argument classes build on each other, so each tool parses only the
    /// fields it accepts.
    /// </summary>
    private class PageGa4PeriodArguments { public string Period { get; init; } = string.Empty; }
    private class PageGa4PeriodAndLimitArguments : PageGa4PeriodArguments { public int? Limit { get; init; } }
    private sealed class PageGa4AudienceBreakdownArguments : PageGa4PeriodAndLimitArguments { public string Dimension { get; init; } = string.Empty; }
    /// <summary>
    /// This is the only property with an explicit JSON name, because its key is snake_case and does
    /// not match the property name.
    /// </summary>
    private sealed class PageGa4EventsArguments : PageGa4PeriodAndLimitArguments { [JsonPropertyName("only_key_event")] public bool? OnlyKeyEvent { get; init; } }
}

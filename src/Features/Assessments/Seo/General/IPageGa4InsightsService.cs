/*
 * Contract for per-page Google Analytics 4 insights. Each method takes one input object and
 * returns its own response type from the Apis namespace. Each also accepts an optional
 * cancellation token that defaults to none. Status, audience, content, live and page-title data
 * are fetched through separate calls, so each can be requested on its own.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;

public interface IPageGa4InsightsService
{
    Task<Apis.GetPageGa4StatusResponse> GetStatusAsync(
        Apis.GetPageGa4StatusInput input,
        CancellationToken cancellationToken = default);

    Task<Apis.GetPageAudienceOverviewResponse> GetAudienceOverviewAsync(
        Apis.GetPageAudienceOverviewInput input,
        CancellationToken cancellationToken = default);

    Task<Apis.GetPageAudienceBreakdownResponse> GetAudienceBreakdownAsync(
        Apis.GetPageAudienceBreakdownInput input,
        CancellationToken cancellationToken = default);

    Task<Apis.GetPageGa4ContentOverviewResponse> GetContentOverviewAsync(
        Apis.GetPageGa4ContentOverviewInput input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Events, links and downloads are three separate content calls, each with its own input and
    /// its own response.
    /// </summary>
    Task<Apis.GetPageGa4ContentEventsResponse> GetContentEventsAsync(
        Apis.GetPageContentEventsInput input,
        CancellationToken cancellationToken = default);

    Task<Apis.GetPageGa4ContentLinksResponse> GetContentLinksAsync(
        Apis.GetPageContentLinksInput input,
        CancellationToken cancellationToken = default);

    Task<Apis.GetPageGa4ContentDownloadsResponse> GetContentDownloadsAsync(
        Apis.GetPageContentDownloadsInput input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Live overview and live trend share GetPageGa4LiveInput, so one input value can drive both
    /// calls.
    /// </summary>
    Task<Apis.GetPageGa4LiveOverviewResponse> GetLiveOverviewAsync(
        Apis.GetPageGa4LiveInput input,
        CancellationToken cancellationToken = default);

    Task<Apis.GetPageGa4LiveTrendResponse> GetLiveTrendAsync(
        Apis.GetPageGa4LiveInput input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Live breakdown takes its own input type, unlike overview and trend.
    /// </summary>
    Task<Apis.GetPageGa4LiveBreakdownResponse> GetLiveBreakdownAsync(
        Apis.GetPageGa4LiveBreakdownInput input,
        CancellationToken cancellationToken = default);

    Task<Apis.GetPageGa4PageTitleResponse> GetPageTitleAsync(
        Apis.GetPageGa4PageTitleInput input,
        CancellationToken cancellationToken = default);
}

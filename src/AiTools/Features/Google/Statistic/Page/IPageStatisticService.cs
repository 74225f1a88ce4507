/*
 * Declares five async page statistic queries. They cover one page matched by its relative and
 * decoded paths, one page by content ID, a list of pages, keyword statistics for chosen page
 * paths, and a page detail with its keyword usages. The calls are independent, and none has to
 * come before another.
 */
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Page;

/// <summary>
/// GetPageByContentIdAsync is the only member whose cancellation token has no default, so every
/// caller must pass one explicitly, for example CancellationToken.None.
/// </summary>
public interface IPageStatisticService
{
    /// <summary>
    /// Returns a page statistic item matching the provided relative and decoded search page paths.
    /// </summary>
    Task<GetPageStatisticResponse> GetPageStatisticAsync(GetPageStatisticInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a page by the main contentId property.
    /// </summary>
    Task<GetPageByContentIdResponse> GetPageByContentIdAsync(GetPageByContentIdInput input, CancellationToken cancellationToken);

    /// <summary>
    /// Lists page statistics synchronized from Google Search Console for the selected site and statistic period.
    /// </summary>
    Task<ListPageStatisticResponse> ListAsync(ListPageStatisticInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists keyword statistics for the selected site, statistic period and page paths.
    /// </summary>
    Task<ListPageStatisticByKeywordResponse> ListByKeywordAsync(ListPageStatisticByKeywordInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a single page with all matching keywords and their usages from page detail search data.
    /// </summary>
    Task<GetPageDetailResponse> GetDetailAsync(GetPageDetailInput input, CancellationToken cancellationToken = default);
}

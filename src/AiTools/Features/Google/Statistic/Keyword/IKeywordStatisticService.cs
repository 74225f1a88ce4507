/*
 * Declares three keyword statistic queries: a flat list, a list grouped by page, and a single
 * keyword together with its pages. All three are async and take an optional cancellation token.
 * Each also takes one input object that carries everything the query needs.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Keyword;

/// <summary>
/// The three methods require no call order among themselves, and each returns its own response
/// type.
/// </summary>
public interface IKeywordStatisticService
{
    /// <summary>
    /// Lists keyword statistics synchronized from Google Search Console for the selected site and statistic period.
    /// </summary>
    Task<ListKeywordStatisticResponse> ListKeywordStatisticAsync(ListKeywordStatisticInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists keyword statistics for the selected site and statistic period, grouped by page URL.
    /// 
    /// The result is returned as keyword items containing a nested page statistic items page.
    /// </summary>
    Task<ListKeywordStatisticByPageResponse> ListKeywordStatisticByPageAsync(ListKeywordStatisticByPageInput input, CancellationToken cancellationToken = default);


    /// <summary>
    /// Returns a single keyword statistic item with its nested page statistic items for the selected site and statistic period.
    /// </summary>
    Task<GetKeywordStatisticByPageResponse> GetKeywordStatisticByPageAsync(GetKeywordStatisticByPageInput input, CancellationToken cancellationToken = default);
}

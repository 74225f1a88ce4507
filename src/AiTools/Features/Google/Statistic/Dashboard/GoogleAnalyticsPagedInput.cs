/*
 * Tightens the inherited paging input so page numbers start at 1 and each page holds 1 to 100
 * items.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public abstract class GoogleAnalyticsPagedInput : ListInput
{
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxDashboardPage)]
    public override int Page { get; set; }

    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxDashboardPageSize)]
    public override int ItemsPerPage { get; set; }

    /// <summary>
    /// The report offset and row limit of the requested page.
    /// </summary>
    public int Skip => (Page - 1) * ItemsPerPage;

    public int Take => ItemsPerPage;

    public PaginationData ToPaginationData(long totalCount) => new() { Page = Page, ItemsPerPage = ItemsPerPage, TotalCount = totalCount };
}

/*
 * Exposes four GET endpoints for page statistics: a paged list, the pages ranking for one keyword,
 * one page's statistics and a page's basic detail. Each action binds its input from the query
 * string and runs the AiToolsValidateInput filter. It then awaits the matching
 * IPageStatisticService method and converts the service response with ToActionResult. Input
 * classes declare site mapping and ids as Required nullable Guids, with NotNull on the getter so
 * callers can read them without null checks.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Page;

public class PageStatisticController(IPageStatisticService service) : AiToolsApiControllerBase
{
    private IPageStatisticService _service = service;

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<ListPageStatisticResponse>> List([FromQuery] ListPageStatisticInput input)
    {
        PagedListResponse<PageStatisticListItemModel> response = await _service.ListAsync(input);
        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<ListPageStatisticByKeywordResponse>> ListByKeyword([FromQuery] ListPageStatisticByKeywordInput input)
    {
        // Unlike List this returns an unpaged ListResponse, ordered by the SortBy and SortDesc
        // values of its input.
        ListResponse<PageStatisticListItemModel> response = await _service.ListByKeywordAsync(input);
        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageStatisticResponse>> Page([FromQuery] GetPageStatisticInput input)
    {
        ResultDataResponse<PageStatisticModel> response = await _service.GetPageStatisticAsync(input);
        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageDetailResponse>> Detail([FromQuery] GetPageDetailInput input)
    {
        ResultDataResponse<PageDetail> response = await _service.GetDetailAsync(input);
        return response.ToActionResult(this);
    }
}

public class ListPageStatisticInput : ListInput
{
    /// <summary>
    /// Nullable so that a missing query value fails Required instead of binding to Guid.Empty;
    /// NotNull on the getter lets code read it as non-null.
    /// </summary>
    [Required]
    public Guid? SiteMappingId { [return: NotNull] get; set; }
    /// <summary>
    /// Not required and not nullable, so an omitted period binds to the enum's default value.
    /// </summary>
    public PeriodLength Period { get; set; }
}
public class ListPageStatisticResponse : PagedListResponse<PageStatisticListItemModel>;

public class PageStatisticModel : PageStatisticModelBase
{
    /// <summary>
    /// Only the single-page model has Keywords and summary graph ranges; list items carry a
    /// position graph instead.
    /// </summary>
    public DecimalNumberModel Keywords { get; set; } = new();
    public IEnumerable<SummaryGraphRange> GraphRanges { get; set; } = [];
}
public class GetPageStatisticInput
{
    [Required]
    public Guid? SiteMappingId { [return: NotNull] get; set; }
    public PeriodLength Period { get; set; }
    [Required]
    public Guid? GscPageId { [return: NotNull] get; set; }
}
public class GetPageStatisticResponse : ResultDataResponse<PageStatisticModel>;

public class ListPageStatisticByKeywordInput
{
    [Required]
    public Guid? SiteMappingId { [return: NotNull] get; set; }
    public PeriodLength Period { get; set; }
    [Required]
    public Guid? GscKeywordId { [return: NotNull] get; set; }
    public string? SortBy { get; set; }
    public bool SortDesc { get; set; }
}
public class ListPageStatisticByKeywordResponse : ListResponse<PageStatisticListItemModel>;

public class PageDetail
{
    public Guid GscPageId { get; set; }
    public string Url { get; set; } = string.Empty;
    /// <summary>
    /// Title here is a non-null string defaulting to empty, unlike the nullable Title on the
    /// statistic models.
    /// </summary>
    public string Title { get; set; } = string.Empty;
}
public class GetPageDetailInput
{
    [Required]
    public Guid? SiteMappingId { [return: NotNull] get; set; }
    [Required]
    public Guid? GscPageId { [return: NotNull] get; set; }
}
public class GetPageDetailResponse : ResultDataResponse<PageDetail>;

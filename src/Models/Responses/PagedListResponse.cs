/*
 * A list response for one page of results, with the paging figures.
 */
namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class PagedListResponse<T> : ListResponse<T>
{
    public PaginationData? Pagination { get; set; }
}

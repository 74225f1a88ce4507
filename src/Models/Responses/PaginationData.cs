/*
 * Paging figures returned with a page of results: the page number (from 1), its size and the
 * number of items over all pages.
 */
namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class PaginationData
{
    public int Page { get; set; }

    public int ItemsPerPage { get; set; }

    public long TotalCount { get; set; }
}

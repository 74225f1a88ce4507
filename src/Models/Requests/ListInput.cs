/*
 * Paging, search and sorting of a list request: Page counts from 1; SortBy names a column that
 * each list checks against its own allowed columns.
 */
namespace Dorvatix.CMS.AiAssistant.Models.Requests;

public class ListInput
{
    public virtual int Page { get; set; } = 1;

    public virtual int ItemsPerPage { get; set; } = 10;

    public virtual string? SearchText { get; set; }

    public virtual string? SortBy { get; set; }

    public virtual bool SortDesc { get; set; }
}

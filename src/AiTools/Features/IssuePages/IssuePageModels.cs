/*
 * Request and response shapes for the issue page endpoints. Both inputs extend ListInput, the get
 * input can also name one page by id, and the list response adds a language display name to the
 * paged result.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;

public class GetIssuePageInput : ListInput
{
    public Guid? SiteDefinitionId { get; set; }
    public Guid? IssuePageId { get; set; }
    public SiteProfileCategory Category { get; set; }
    public string Language { get; set; }
}

public class GetIssuePageResponse : ResultDataResponse<IssuePageModel>
{
}

public class ListIssuePageInput : ListInput
{
    public Guid? SiteDefinitionId { get; set; }
    public SiteProfileCategory Category { get; set; }

    /// <summary>
    /// Required lets model validation reject a request with no language, and NotNull tells nullable
    /// analysis that callers may treat the getter's value as non-null.
    /// </summary>
    [Required]
    public string Language { [return: NotNull] get; set; }
}

public class ListIssuePageResponse : PagedListResponse<IssuePageModel>
{
    public string LanguageName { get; set; } = string.Empty;
}

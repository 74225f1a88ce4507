/*
 * Exposes two GET endpoints that bind their input from the query string, await the issue page
 * service and pass the result, together with the controller, to ToActionResult. IssuePageModel is
 * the shape those results carry for one page: its content issues, its URLs, its available
 * languages, the ids of the next and previous pages, and its row number within a total count.
 * Nested classes describe each issue and its language entries.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;

public class IssuePageController : AiToolsApiControllerBase
{
    private IIssuePageService _issuePageService;

    public IssuePageController(IIssuePageService service) => _issuePageService = service;

    /// <summary>
    /// Get and List differ only in the input type they bind and the service method they call.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<GetIssuePageResponse>> Get([FromQuery] GetIssuePageInput input) =>
        (await _issuePageService.GetAsync(input)).ToActionResult(this);

    [HttpGet]
    public async Task<ActionResult<ListIssuePageResponse>> List([FromQuery] ListIssuePageInput input) =>
        (await _issuePageService.ListAsync(input)).ToActionResult(this);
}

public class IssuePageModel
{
    public Guid Id { get; set; }
    public int ContentReferenceId { get; set; }
    public Guid? NextPageId { get; set; }
    public Guid? PreviousPageId { get; set; }

    /// <summary>
    /// Collections and strings start empty rather than null, so a model built without setting them
    /// still serialises as empty values.
    /// </summary>
    public List<ContentIssueModel> ContentIssues { get; set; } = [];
    public string PublicUrl { get; set; } = string.Empty;
    public string PreviewUrl { get; set; } = string.Empty;
    public string EditorialUrl { get; set; } = string.Empty;
    public string PageName { get; set; } = string.Empty;
    public List<IssuePageLanguageModel> Languages { get; set; } = [];
    public int RowNumber { get; set; }
    public int TotalCount { get; set; }
    public bool HasReadPermission { get; set; }
    /// <summary>
    /// Unlike the other strings, ErrorMessage has no default and stays null until it is set.
    /// </summary>
    public string ErrorMessage { get; set; }

    public class ContentIssueModel
    {
        public Guid Id { get; set; }
        public Guid IssuePageId { get; set; }
        public string SuggestedText { get; set; }
        public ContentIssueStatus Status { get; set; }
        public Guid SiteProfileId { get; set; }
        public string CurrentText { get; set; }
        public string Message { get; set; }
        public GenerationType? GenerationType { get; set; }
        public bool HasPublishPermission { get; set; }
        public string OwnerContentLanguage { get; set; } = string.Empty;
        public string OwnerContentLanguageDisplayName { get; set; } = string.Empty;
        public ContentIssueType ContentIssueType { get; set; }
        public string PropertyName { get; set; }
        public string DisplayName { get; set; }
        public IEnumerable<FaqViewModel> Faqs { get; set; } = [];

        public List<ContentIssueLanguageModel> Languages { get; set; } = [];
    }

    /// <summary>
    /// Holds the code and display name that the page-level and issue-level language entries share.
    /// </summary>
    public abstract class LanguageModelBase
    {
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Adds a count and the id of the issue that this language entry belongs to.
    /// </summary>
    public class ContentIssueLanguageModel : LanguageModelBase
    {
        public int ItemCount { get; set; }
        public Guid ContentIssueId { get; set; }
    }

    public class IssuePageLanguageModel : LanguageModelBase
    {
        public Guid IssuePageId { get; set; }
    }
}

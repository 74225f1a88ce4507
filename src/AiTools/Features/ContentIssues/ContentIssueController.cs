/*
 * Maps HTTP requests for content issues onto the content issue service and turns each service
 * response into an action result. It covers listing with query input, suggesting a text, editing,
 * and publishing many issues at once.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

/// <summary>
/// API controller for listing, suggesting, editing and publishing content issues.
/// </summary>
public class ContentIssueController(IContentIssueService service) : AiToolsApiControllerBase
{
    #region Properties

    #endregion

    #region Fields

    private readonly IContentIssueService _service = service;

    #endregion

    #region Constructors

    #endregion

    #region Methods

    public async Task<ActionResult<ListContentIssuesResponse>> List([FromQuery] ListContentIssuesInput input)
    {
        var response = await _service.ListAsync(input);

        return response.ToActionResult(this);
    }

    /// <summary>
    /// The guid route constraint means only GUID segments reach this action. The request's
    /// cancellation token is passed through so an aborted request can stop suggestion work.
    /// </summary>
    [HttpPost("{id:guid}")]
    public async Task<ActionResult<SuggestTextResponse>> Suggest(Guid id, CancellationToken cancellationToken)
    {
        var input = new SuggestTextInput
        {
            Id = id
        };

        var response = await _service.SuggestTextAsync(input, cancellationToken);

        return response.ToActionResult(this);
    }

    [HttpPut("{id:guid}")]
    public async Task<ActionResult<EditResponse>> Edit(Guid id, [FromBody] EditInput input)
    {
        // The id from the route replaces any id sent in the body, so the URL decides which issue
        // is edited.
        input.Id = id;

        var response = await _service.EditAsync(input);

        return response.ToActionResult(this);
    }

    /// <summary>
    /// Without a route id, the issues to publish come only from the body.
    /// </summary>
    [HttpPut]
    public async Task<ActionResult<PublishManyResponse>> Publish([FromBody] PublishManyInput manyInput)
    {
        var response = await _service.PublishManyAsync(manyInput);

        return response.ToActionResult(this);
    }

    #endregion
}

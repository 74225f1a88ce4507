/*
 * Exposes list, create, update and delete endpoints for a page's target keywords, and forwards
 * each one to ITargetKeywordService. Each endpoint turns the returned response into an action
 * result. The inputs carry the content link and language through a shared base record. Update and
 * delete take the keyword's Guid from the route.
 */
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;

public class TargetKeywordController(ITargetKeywordService service) : AiApiControllerBase
{
    [HttpGet]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<ListTargetKeywordsResponse>> List([FromQuery] ListTargetKeywordsInput input, CancellationToken cancellationToken)
    {
        return (await service.ListAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpPost]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<CreateTargetKeywordResponse>> Create(
        [FromBody] CreateTargetKeywordInput input,
        CancellationToken cancellationToken)
    {
        return (await service.CreateAsync(input, cancellationToken)).ToActionResult(this);
    }

    [ValidateInput]
    [HandleException]
    [HttpPut("{id:guid}")]
    public async Task<ActionResult<UpdateTargetKeywordResponse>> Update(Guid id,
        [FromBody] UpdateTargetKeywordInput input,
        CancellationToken cancellationToken)
    {
        // The route id is written after model binding, and the property is JsonIgnore and
        // internal, so the request body cannot set it.
        input.Id = id;

        return (await service.UpdateAsync(input, cancellationToken)).ToActionResult(this);
    }

    [ValidateInput]
    [HandleException]
    [HttpDelete("{id:guid}")]
    public async Task<ActionResult<DeleteTargetKeywordResponse>> Delete(Guid id, CancellationToken cancellationToken)
    {
        // Delete needs only the id, with no content link or language, and its response data is a
        // Guid.
        return (await service.DeleteAsync(id, cancellationToken)).ToActionResult(this);
    }
}

public record TargetKeywordModel
{
    public Guid Id { get; init; }
    public string Keyword { get; init; } = string.Empty;
    public KeywordPriority Priority { get; init; }
}

public record TargetKeywordInputBase
{
    [Required]
    public required string ContentLink { get; init; }

    [Required]
    public required string Language { get; init; }
}

public record ListTargetKeywordsInput : TargetKeywordInputBase;

/// <summary>
/// Listing returns TargetKeywordVersionProjected records, not TargetKeywordModel instances.
/// </summary>
public class ListTargetKeywordsResponse : ListResponse<TargetKeywordVersionProjected>;

public record CreateTargetKeywordInput : TargetKeywordInputBase
{
    [Required]
    public required string Keyword { get; init; }

    /// <summary>
    /// Priority is optional, and when it is omitted it keeps the enum's default zero value.
    /// </summary>
    public KeywordPriority Priority { get; init; }
}

public class CreateTargetKeywordResponse : ResultDataResponse<TargetKeywordModel>;

public record UpdateTargetKeywordInput : TargetKeywordInputBase
{
    [Required]
    public required string Keyword { get; init; }

    [JsonIgnore]
    internal Guid Id { get; set; }

    /// <summary>
    /// As in create, an omitted Priority binds to the enum default rather than keeping the stored
    /// value.
    /// </summary>
    public KeywordPriority Priority { get; init; }
}

public class UpdateTargetKeywordResponse : ResultDataResponse<TargetKeywordModel>;

public class DeleteTargetKeywordResponse : ResultDataResponse<Guid>;

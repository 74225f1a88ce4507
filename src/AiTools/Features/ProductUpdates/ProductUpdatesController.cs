/*
 * Defines the release list and release detail models and serves them through two GET actions that
 * pass the cursor, limit, version and cancellation token straight to the product update service.
 * Successful results go through the shared ToActionResult extension. Failed ones become a JSON
 * error body whose HTTP status comes from the result's StatusCode, so the service, not the
 * controller, decides which status a failure gets.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ProductUpdates;

public class ReleaseUpdateItemModel
{
    public string Key { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public DateTimeOffset? LastUpdatedAt { get; set; }
    public string? Summary { get; set; }
    public List<string> Highlights { get; set; } = [];
    public bool HasBreakingChanges { get; set; }
    public DateTimeOffset? DisplayDate { get; set; }
}

public class ReleaseUpdateDetailModel : ReleaseUpdateItemModel
{
    public string? NotesStatus { get; set; }
    public string? ReleaseNotesHtml { get; set; }
}

public class InstalledVersionModel
{
    public string Version { get; set; } = string.Empty;
}

public class ReleaseUpdatesModel
{
    public InstalledVersionModel InstalledVersion { get; set; } = new();
    /// <summary>
    /// NextCursor and HasMore describe paging. ListReleases takes a matching cursor argument.
    /// </summary>
    public string? NextCursor { get; set; }
    public bool HasMore { get; set; }
    public int NewerReleaseCount { get; set; }
    public string? LatestRecommendedVersion { get; set; }
    public List<ReleaseUpdateItemModel> Items { get; set; } = [];
}

/// <summary>
/// Like ResultDataResponse but also carries an HTTP status code.
/// </summary>
public class ProductUpdateResult<T> : ResultDataResponse<T>
{
    /// <summary>
    /// This value is read only on failure, where ToActionResult copies it into the error response.
    /// A successful result's status comes from the shared extension instead.
    /// </summary>
    public System.Net.HttpStatusCode StatusCode { get; set; } = System.Net.HttpStatusCode.OK;
}

internal sealed class ProductUpdateEnvelope<T>
{
    public T? Data { get; set; }
    public bool IsSuccess { get; set; }
    public string? Message { get; set; }
}

public class ProductUpdatesController : AiToolsApiControllerBase
{
    readonly IProductUpdateService _service;

    public ProductUpdatesController(IProductUpdateService service)
    {
        _service = service;
    }

    [HttpGet]
    public async Task<ActionResult<ReleaseUpdatesModel>> ListReleases(
        string? cursor,
        int? limit,
        CancellationToken cancellationToken)
    {
        ProductUpdateResult<ReleaseUpdatesModel> result = await _service.ListReleasesAsync(cursor, limit, cancellationToken);
        return ToActionResult(result);
    }

    [HttpGet]
    public async Task<ActionResult<ReleaseUpdateDetailModel>> GetRelease(string version, CancellationToken cancellationToken)
    {
        ProductUpdateResult<ReleaseUpdateDetailModel> result = await _service.GetReleaseAsync(version, cancellationToken);
        return ToActionResult(result);
    }

    ActionResult ToActionResult<T>(ProductUpdateResult<T> result)
    {
        if (result.IsSuccess)
        {
            return result.ToActionResult(this);
        }

        ErrorResponse errorResponse = new()
        {
            Title = result.Message ?? "One or more error occurred.",
            Code = result.ErrorCode,
            HttpStatusCode = result.StatusCode,
        };

        // The error body is written by UnifiedJsonSerializer into a ContentResult rather than
        // returned as an object result. Its JSON shape therefore comes from that serializer, and
        // its status from ErrorResponse.Status, not from MVC's output formatters.
        return new ContentResult
        {
            Content = UnifiedJsonSerializer.Serialize(errorResponse),
            ContentType = "application/json",
            StatusCode = errorResponse.Status,
        };
    }
}

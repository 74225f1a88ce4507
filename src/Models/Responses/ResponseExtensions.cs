/*
 * Turns a service response into the controller's HTTP result: a successful response is answered
 * with 200 OK, a failed one with 400 Bad Request; the body is the response itself either way.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public static class ResponseExtensions
{
    public static ActionResult ToActionResult(this ApiResponse response, ControllerBase controller)
        => response.IsSuccess ? controller.Ok(response) : controller.BadRequest(response);

    public static ActionResult ToActionResult<TItem>(this ListResponse<TItem> response, ControllerBase controller)
        => ToActionResult((ApiResponse)response, controller);
}

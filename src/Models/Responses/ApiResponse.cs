/*
 * Common part of every API response: whether the call succeeded and a message for the editor.
 * ToActionResult turns any of them into an HTTP result.
 */
namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public abstract class ApiResponse
{
    public bool IsSuccess { get; set; }

    public string? Message { get; set; }
}

/*
 * Common part of every API response: whether the call succeeded and a message for the editor.
 * ToActionResult turns any of them into an HTTP result.
 */
namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public abstract class ApiResponse
{
    // True unless a service says otherwise: most services set IsSuccess = false on failure only
    // (about 200 places) and leave it unset on success (ContentTypeService, SiteDefinitionService...).
    public bool IsSuccess { get; set; } = true;

    public string? Message { get; set; }
}

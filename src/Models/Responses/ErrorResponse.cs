/*
 * The body of an error answer: a title for the editor, an optional machine-readable code and the
 * HTTP status, which Status gives as a number.
 */
using System.Net;

namespace Dorvatix.CMS.AiAssistant.Models.Responses;

public class ErrorResponse
{
    public string? Title { get; set; }

    public string? Code { get; set; }

    public HttpStatusCode HttpStatusCode { get; set; } = HttpStatusCode.InternalServerError;

    public int Status => (int)HttpStatusCode;
}

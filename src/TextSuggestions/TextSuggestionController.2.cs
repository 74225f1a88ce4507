/*
 * API controller with two POST actions that pass the request to TextSuggestionService. The
 * "prompt" action returns the built prompt text as an ordinary result. The "generate" action lets
 * the service write its output directly into the HTTP response.
 */
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public class TextSuggestionController : ApiControllerV1Base
{
    private readonly TextSuggestionService _textSuggestionService;

    public TextSuggestionController(TextSuggestionService textSuggestionService)
    {
        _textSuggestionService = textSuggestionService;
    }

    [HandleException]
    [HttpPost("prompt")]
    [ValidateInput]
    public ActionResult<string> Prompt([FromBody] SuggestTextRequest request)
    {
        return Ok(_textSuggestionService.GeneratePrompt(request));
    }

    [HttpPost("generate")]
    [ValidateInput]
    [Attributes.HandleException(Stream = true)]
    public Task Generate([FromBody] SuggestTextRequest request, CancellationToken cancellationToken)
    {
        // ASP.NET Core binds this token to request abortion, so a client disconnect signals it to
        // the service.
        return _textSuggestionService.GenerateTextAsync(Response, request, cancellationToken);
    }
}

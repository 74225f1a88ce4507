/*
 * Exposes two POST endpoints that pass a SuggestTextRequest to TextSuggestionService. Prompt
 * returns the rendered prompt text as an ordinary result. Generate streams generated text straight
 * into the HTTP response. Both run under the ValidateInput and HandleException attributes, and
 * Generate's handler is marked for streaming. The controller keeps no state beyond the injected
 * service.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

/// <summary>
/// API controller for AI-powered text suggestions and generation.
/// </summary>
public class TextSuggestionController(TextSuggestionService textSuggestionService) : AiApiControllerBase
{
    private readonly TextSuggestionService _textSuggestionService = textSuggestionService;

    /// <summary>
    /// Builds and returns the final AI request text without invoking the target AI connector.
    /// </summary>
    /// <param name="request">The source text, target content, and instruction to render into a final prompt.</param>
    /// <returns>The final AI request text that was built for the target model.</returns>
    /// <remarks><b>Sample request</b><code>Prompt(new SuggestTextRequest
    /// {
    ///   ContentId = "580906",
    ///   PropertyName = "TeaserText",
    ///   Text = "Compare observability tools and explain how they differ for application monitoring.",
    ///   Instruction = Instructions.MetaDescription,
    ///   Length = Lengths.Normal,
    ///   Format = Formats.Paragraph,
    ///   Tone = "Informative",
    /// });</code></remarks>
    /// <response code="200">The final AI request text was built successfully.</response>
    /// <response code="400">The request is invalid.</response>
    /// <response code="500">The server could not build the final AI request text.</response>
    [HttpPost]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<string>> Prompt([FromBody] SuggestTextRequest request)
    {
        // The service checks read access and renders the prompt without licence checks or a
        // connector call, so this endpoint never reaches the AI model.
        var result = await _textSuggestionService.GeneratePromptTextAsync(request);

        return Ok(result);
    }

    /// <summary>
    /// Generates text suggestions with the configured AI connector and streams the response back to the client.
    /// </summary>
    /// <param name="request">The source text, target content, and instruction to send to the AI model.</param>
    /// <param name="cancellationToken">Token used to cancel the request and stop the AI generation when the client disconnects.</param>
    /// <remarks><b>Sample request</b><code>Generate(new SuggestTextRequest
    /// {
    ///   ContentId = "580906",
    ///   PropertyName = "TeaserText",
    ///   Text = "Compare observability tools and explain how they differ for application monitoring.",
    ///   Instruction = Instructions.MetaTitle,
    ///   Format = Formats.Plain,
    ///   Tone = "Simple and friendly",
    /// });</code></remarks>
    [HttpPost]
    [ValidateInput]
    [HandleException(UseStream = true)]
    public Task Generate([FromBody] SuggestTextRequest request, CancellationToken cancellationToken)
    {
        // The flag is ignored in JSON, so the client cannot supply it. It has to be set here, on
        // the server, before the service builds the request model.
        request.IsInteractive = true;
        // The service writes into Response itself, error text included, so the action returns no
        // result object. The token lets generation stop when the client disconnects.
        return _textSuggestionService.SuggestTextAsStreamAsync(Response, request, cancellationToken);
    }
}

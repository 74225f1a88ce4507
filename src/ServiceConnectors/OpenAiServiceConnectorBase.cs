/*
 * Text suggestions over an OpenAI-style chat completion service (OpenAI or Azure OpenAI). The
 * rendered instruction sections go in a system message and the content sections (and the image,
 * for vision prompts) in a user message; the model comes from the configured text or vision model.
 * The plain call returns the first choice's text, or the provider's error as ErrorMessage. The
 * streamed call writes each text delta to the editor's response as it arrives, and a provider
 * error as one error text in the same body.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.OpenAI;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.ChatCompletions;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Shared;
using Dorvatix.CMS.AiAssistant.OpenAI.Services;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public abstract class OpenAiServiceConnectorBase(
    IOpenAiService openAiService,
    IOpenAiModelResolver modelResolver,
    IPromptRenderer promptRenderer,
    ILocalizationService localizationService) : IAiServiceConnector
{
    protected IOpenAiService OpenAiService { get; } = openAiService;
    protected IOpenAiModelResolver ModelResolver { get; } = modelResolver;

    public abstract string DisplayName { get; }

    public virtual bool IsConfigured => OpenAiService.IsConfigured;

    public virtual async Task<SuggestTextResponse> SuggestTextAsync(PromptContext promptContext,
        CancellationToken cancellationToken = default)
    {
        var response = await OpenAiService.CreateChatCompletionAsync(CreateChatCompletionRequest(promptContext), cancellationToken);
        if (!response.IsSuccess)
        {
            return new SuggestTextResponse
            {
                HttpStatusCode = response.HttpStatusCode,
                ErrorCode = response.Error?.Code,
                ErrorMessage = GetErrorMessage(response)
            };
        }

        return new SuggestTextResponse
        {
            HttpStatusCode = response.HttpStatusCode,
            RequestId = response.Id,
            Text = response.Choices.FirstOrDefault()?.Message?.Content ?? string.Empty
        };
    }

    public virtual async Task<bool> SuggestTextAsStreamAsync(HttpResponse httpResponse, PromptContext promptContext,
        CancellationToken cancellationToken = default)
    {
        httpResponse.ContentType = "text/event-stream";

        await foreach (var chunk in OpenAiService.CreateChatCompletionAsStreamAsync(CreateChatCompletionRequest(promptContext), cancellationToken))
        {
            // An error body is parsed into the same type, so it shows up as a chunk with Error.
            if (chunk.Error != null)
            {
                await StreamHelpers.WriteErrorMessageToStreamAsync(httpResponse.Body, GetErrorMessage(chunk));
                return false;
            }

            var delta = chunk.Choices.FirstOrDefault()?.Delta?.Content;
            if (!string.IsNullOrEmpty(delta))
            {
                await httpResponse.WriteAsync(delta, cancellationToken);
                await httpResponse.Body.FlushAsync(cancellationToken);
            }
        }

        return true;
    }

    protected virtual CreateChatCompletionRequest CreateChatCompletionRequest(PromptContext promptContext)
    {
        var instructions = promptRenderer.RenderInstructions(promptContext);
        var contents = promptRenderer.RenderContents(promptContext);
        var messages = new List<ChatMessage>();

        if (string.IsNullOrWhiteSpace(contents) && string.IsNullOrEmpty(promptContext.Image))
        {
            // Nothing to work on but the instructions (a custom prompt): they are the user's message.
            messages.Add(new ChatMessage(OpenAiConstants.ChatMessageRoles.User, instructions));
        }
        else
        {
            messages.Add(new ChatMessage(OpenAiConstants.ChatMessageRoles.System, instructions));
            messages.Add(new ChatMessage(OpenAiConstants.ChatMessageRoles.User, string.IsNullOrEmpty(promptContext.Image)
                ? contents
                : string.IsNullOrWhiteSpace(contents)
                    ? new object[] { new ChatMessageImageContent(promptContext.Image) }
                    : new object[] { new ChatMessageTextContent(contents), new ChatMessageImageContent(promptContext.Image) }));
        }

        return new CreateChatCompletionRequest
        {
            Model = ModelResolver.Resolve(promptContext.AiServiceType).Name,
            Messages = messages
        };
    }

    protected virtual string GetErrorMessage(ResponseBase response)
    {
        return !string.IsNullOrWhiteSpace(response.Error?.Message)
            ? response.Error.Message
            : localizationService.Translate(() => LocalizationResources.ServiceConnector.DorvatixOpenAi.AiServiceUnknownErrorMessage);
    }
}

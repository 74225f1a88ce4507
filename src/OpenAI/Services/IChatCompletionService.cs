/*
 * Sends a chat completion request in one of two ways: in one call that awaits a single response,
 * or as a stream that yields a series of responses in turn. Both forms take an optional
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.ChatCompletions;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses.ChatCompletions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Services;

public interface IChatCompletionService
{
    Task<CreateChatCompletionResponse> CreateChatCompletionAsync(
        CreateChatCompletionRequest request,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<CreateChatCompletionResponse> CreateChatCompletionAsStreamAsync(
        CreateChatCompletionRequest request,
        CancellationToken cancellationToken = default);
}

/*
 * The same one-shot and streaming pair as for chat, but over plain completion requests and
 * responses; the streaming form is an async sequence to enumerate with await foreach.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.Completions;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses.Completions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Services;

public interface ICompletionService
{
    Task<CreateCompletionResponse> CreateCompletionAsync(
        CreateCompletionRequest request,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<CreateCompletionResponse> CreateCompletionAsStreamAsync(
        CreateCompletionRequest request,
        CancellationToken cancellationToken = default);
}

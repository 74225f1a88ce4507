/*
 * A named text-suggestion backend with a configured flag. SuggestTextAsync returns the suggestion
 * as an object, while SuggestTextAsStreamAsync takes the HttpResponse and returns only a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IAiServiceConnector
{
    string DisplayName { get; }
    bool IsConfigured { get; }

    Task<SuggestTextResponse> SuggestTextAsync(
        PromptContext promptContext,
        CancellationToken cancellationToken = default);

    Task<bool> SuggestTextAsStreamAsync(
        HttpResponse httpResponse,
        PromptContext promptContext,
        CancellationToken cancellationToken = default);
}

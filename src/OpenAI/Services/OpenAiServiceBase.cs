/*
 * Abstract base that sends chat and plain completion requests over an HTTP client and endpoint
 * addresses that each subclass supplies. The plain methods post once and return the whole
 * deserialized reply. The streaming methods turn on the request's stream flag and read the reply
 * line by line, removing a leading "data: " prefix. They stop at a "[DONE]" line and yield each
 * chunk that parses to a non-null object. Both request kinds share this flow and differ only in
 * endpoint and model types.
 */
using System.Runtime.CompilerServices;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.ChatCompletions;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.Completions;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses.ChatCompletions;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses.Completions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Services
{
    public abstract class OpenAiServiceBase : IOpenAiService
    {
        /// <summary>
        /// Assigned only by the constructor and left for subclasses to read.
        /// </summary>
        protected readonly DorvatixOptions Options;
        protected readonly AiAssistantHttpClientFactory HttpClientFactory;

        /// <summary>
        /// Address posted to by both completion methods, while ChatCompletions serves both chat
        /// methods.
        /// </summary>
        protected abstract string Completions();
        protected abstract string ChatCompletions();
        /// <summary>
        /// Called once at the start of every request method, so a subclass decides per call which
        /// client is used.
        /// </summary>
        protected abstract HttpClient GetHttpClient();
        public abstract bool IsConfigured { get; }

        public virtual Task<CreateChatCompletionResponse?> CreateChatCompletionAsync(CreateChatCompletionRequest request,
            CancellationToken cancellationToken = default)
        {
            // Resolves to whatever PostAsObjectAsync produces, which the declared type allows to
            // be null.
            return GetHttpClient()
                .PostAsObjectAsync<CreateChatCompletionResponse?>(ChatCompletions(), request, cancellationToken);
        }

        public virtual Task<CreateCompletionResponse?> CreateCompletionAsync(CreateCompletionRequest request,
            CancellationToken cancellationToken = default)
        {
            return GetHttpClient()
                .PostAsObjectAsync<CreateCompletionResponse?>(Completions(), request, cancellationToken);
        }

        protected OpenAiServiceBase(DorvatixOptions options, AiAssistantHttpClientFactory httpClientFactory)
        {
            Options = options;
            HttpClientFactory = httpClientFactory;
        }

        public virtual async IAsyncEnumerable<CreateChatCompletionResponse?> CreateChatCompletionAsStreamAsync(CreateChatCompletionRequest request, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // This changes the caller's request object, and the flag stays true after the call.
            request.Stream = true;

            var httpClient = GetHttpClient();
            using var httpResponseMessage = await httpClient.PostAsStreamAsync(ChatCompletions(), request, cancellationToken);
            var responseStream = await httpResponseMessage.Content.ReadAsStreamAsync(cancellationToken);
            // Disposes the response stream when enumeration ends, including when the consumer
            // stops early or cancels.
            await using var _ = responseStream;
            
            using var responseStreamReader = new StreamReader(responseStream);

            while (!responseStreamReader.EndOfStream)
            {
                // Cancellation is checked once per line, so a line that is already being read
                // completes first.
                cancellationToken.ThrowIfCancellationRequested();

                var contentBlock = await responseStreamReader.ReadLineAsync(cancellationToken);
                // Blank lines separate events in the stream and are skipped.
                if (!String.IsNullOrEmpty(contentBlock))
                {
                    
                    // Only a prefix at the very start is removed: "data: {...}" becomes "{...}",
                    // and lines without it pass through unchanged.
                    if (contentBlock.IndexOf("data: ", StringComparison.Ordinal) == 0)
                    {
                        contentBlock = contentBlock["data: ".Length..];
                    }

                    // The end marker stops the enumeration even if more data follows.
                    if (contentBlock.StartsWith("[DONE]"))
                    {
                        break;
                    }
                    
                    CreateChatCompletionResponse? contentItemModelObject;
                    
                    try
                    {
                        contentItemModelObject = UnifiedJsonSerializer.Deserialize<CreateChatCompletionResponse?>(contentBlock);
                    }
                    catch (Exception)
                    {
                        // When a line is not valid JSON on its own, the rest of the stream is
                        // appended and parsed as one document. An error body split across lines is
                        // rejoined this way. If this parse also fails, its exception reaches the
                        // consumer. Afterwards the reader is at the end, so the loop exits.
                        contentBlock = contentBlock + await responseStreamReader.ReadStreamToEndAsync(cancellationToken);                        
                        contentItemModelObject = UnifiedJsonSerializer.Deserialize<CreateChatCompletionResponse?>(contentBlock);
                    }
                    
                
                    // Null results are dropped, so consumers never receive null despite the
                    // nullable element type.
                    if(contentItemModelObject != null)
                        yield return contentItemModelObject;
                }
            }
        }

        /// <summary>
        /// Streams plain completions with the same line handling, end marker and parse fallback as
        /// the chat stream.
        /// </summary>
        public virtual async IAsyncEnumerable<CreateCompletionResponse?> CreateCompletionAsStreamAsync(CreateCompletionRequest request,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            request.Stream = true;

            var httpClient = GetHttpClient();
            using var httpResponseMessage =
                await httpClient.PostAsStreamAsync(Completions(), request, cancellationToken);

            var responseStream = await httpResponseMessage.Content.ReadAsStreamAsync(cancellationToken);
            await using var _ = responseStream;
            using var responseStreamReader = new StreamReader(responseStream);

            while (!responseStreamReader.EndOfStream)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var contentBlock = await responseStreamReader.ReadLineAsync(cancellationToken);
                if (!String.IsNullOrEmpty(contentBlock))
                {
                    
                    if (contentBlock.IndexOf("data: ", StringComparison.Ordinal) == 0)
                    {
                        contentBlock = contentBlock["data: ".Length..];
                    }

                    if (contentBlock.StartsWith("[DONE]"))
                    {
                        break;
                    }
                    
                    CreateCompletionResponse? contentItemModelObject;
                    
                    try
                    {
                        contentItemModelObject = UnifiedJsonSerializer.Deserialize<CreateCompletionResponse?>(contentBlock);
                    }
                    catch (Exception)
                    {
                        contentBlock = contentBlock + await responseStreamReader.ReadStreamToEndAsync(cancellationToken);                        
                        contentItemModelObject = UnifiedJsonSerializer.Deserialize<CreateCompletionResponse?>(contentBlock);
                    }
                    
                
                    if(contentItemModelObject != null)
                        yield return contentItemModelObject;
                }
            }
        }
    }
}

/*
 * Sends a text-suggestion request to the remote AI service and returns its parsed reply. Each call
 * builds a fresh client from the shared factory and points it at the base class's BaseAddressUri.
 * It then adds the API key and, when one is known, the Base64 user name as headers. A 401 becomes
 * a subscription error, other failure codes throw from EnsureSuccessStatusCode, and every
 * exception is logged and rethrown.
 */
using System.Net;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Json;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AiIntegration
{
    using System.Threading;
    using System.Threading.Tasks;
    using TextSuggestions;

    internal class AiToolsTextSuggestionService : TextSuggestionService
    {
        public AiToolsTextSuggestionService(
            UnifiedHttpClientFactory httpClientFactory,
            TextSuggestionModelBuilder modelBuilder,
            ApiServiceUrlResolver apiServiceUrlResolver,
            DorvatixOptionsResolver dorvatixOptionsResolver)
            : base(httpClientFactory, modelBuilder, apiServiceUrlResolver, dorvatixOptionsResolver)
        { }

        public async Task<AiSuggestTextResponse> GenerateTextAsync(
            AiSuggestTextRequest request,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var httpClient = HttpClientFactory.Create();
                // These must be set before SendAsync, because HttpClient rejects changes to
                // Timeout and BaseAddress once a request has started.
                httpClient.Timeout = TimeSpan.FromMinutes(1);
                httpClient.BaseAddress = BaseAddressUri;
                httpClient.DefaultRequestHeaders.Add("x-api-key", AiAssistantOptions.ApiKey);
                var username = PrincipalHelpers.GetUsernameAsBase64();
                if(!string.IsNullOrEmpty(username))
                {
                    httpClient.DefaultRequestHeaders.Add("x-user", username);
                }

                // The path is relative to BaseAddress; if the base has no trailing slash, its last
                // segment is replaced instead of extended.
                var requestMessage = new HttpRequestMessage(
                    HttpMethod.Post,
                    $"api/1/TextSuggestion/Suggest")
                {
                    Headers = {
                        { "Accept", "application/json" },
                        { "ContentType", "application/json" }
                    },
                    Content = CreateStringContent(request)
                };

                using (var responseMessage = await httpClient.SendAsync(requestMessage, cancellationToken))
                {
                    // Checked before EnsureSuccessStatusCode so that a 401 surfaces as the
                    // subscription message instead of a generic HttpRequestException.
                    if(responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new AiAssistantException("You presently don't have an active subscription for the service.");
                    }

                    responseMessage.EnsureSuccessStatusCode();
                    var json = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
                    // A body that deserializes to null gives an empty response, with Text empty
                    // and HttpStatusCode 0.
                    return UnifiedJsonSerializer.Deserialize<AiSuggestTextResponse>(json)
                        ?? new AiSuggestTextResponse();
                }
            }
            catch (Exception ex)
            {
                // Logs the message, then rethrows with throw; so the original stack is kept and
                // callers still see the failure, including the 401 exception.
                LogManager.GetLogger(typeof(AiToolsTextSuggestionService)).Error(ex.Message, ex);
                throw;
            }
        }
    }
}

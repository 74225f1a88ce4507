/*
 * Sends the assistant's requests as JSON in two ways. PostAsObjectAsync waits for the whole body
 * and maps it to a ResponseBase subtype. PostAsStreamAsync returns as soon as the headers arrive,
 * so the caller can read the event stream as it comes in and must dispose the response.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Infrastructure;

public static class HttpClientExtensions
{
    public static async Task<TResponse> PostAsObjectAsync<TResponse>(this HttpClient client, string uri, object requestModel, CancellationToken cancellationToken = default)
        where TResponse : ResponseBase
    {
        HttpResponseMessage responseMessage = await client.PostAsJsonAsync(uri, requestModel, cancellationToken);

        // Non-success responses are not thrown. Their body is parsed like any other, so error
        // payloads must fit TResponse.
        TResponse responseModel = UnifiedJsonSerializer.Deserialize<TResponse>(await responseMessage.Content.ReadAsStringAsync(cancellationToken));
        if (responseModel is null)
        {
            // Raised when the body deserializes to null, for example the literal "null".
            throw new InvalidOperationException();
        }

        // The status is copied onto the model so callers can tell a success from an error payload.
        responseModel.HttpStatusCode = responseMessage.StatusCode;

        return responseModel;
    }

    public static Task<HttpResponseMessage> PostAsStreamAsync(this HttpClient client, string uri, object requestModel, CancellationToken cancellationToken = default)
    {
        HttpContent jsonContent = CreateJsonContent(requestModel);
        HttpRequestMessage request = CreatePostEventStreamRequest(uri, jsonContent);

        // ResponseHeadersRead keeps the body unbuffered, so it can be read incrementally.
        return client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }

    private static HttpRequestMessage CreatePostEventStreamRequest(string uri, HttpContent content)
    {
        return new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Headers = { Accept = { new MediaTypeWithQualityHeaderValue("text/event-stream") } },
            Content = content
        };
    }

    public static HttpContent CreateJsonContent(this object content)
    {
        // Serializes with the shared camel-case options and labels the body as UTF-8 JSON.
        return new StringContent(UnifiedJsonSerializer.Serialize(content), Encoding.UTF8, "application/json");
    }
}

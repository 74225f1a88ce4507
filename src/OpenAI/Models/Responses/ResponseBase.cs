/*
 * Base of the completion replies read by HttpClientExtensions.PostAsObjectAsync. Error payloads are
 * parsed into the same type, so the provider's error object lands in Error; the HTTP status is set
 * after parsing.
 */
using System.Net;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;

public abstract class ResponseBase
{
    [JsonIgnore]
    public HttpStatusCode HttpStatusCode { get; set; }

    [JsonPropertyName("error")]
    public ErrorResponse? Error { get; set; }

    [JsonIgnore]
    public bool IsSuccess => Error == null && (int)HttpStatusCode is >= 200 and < 300;
}

/*
 * An image part of a chat message's content: an image URL or a base64 data URL, with the detail
 * level the model should look at it with.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Shared;

public class ChatMessageImageContent(string url, ImageDetails detail = ImageDetails.auto) : IChatMessageContent
{
    [JsonPropertyName("type")]
    public string Type => "image_url";

    [JsonPropertyName("image_url")]
    public ImageUrl Image { get; } = new() { Url = url, Detail = detail };

    public class ImageUrl
    {
        [JsonPropertyName("url")]
        public string Url { get; init; } = string.Empty;

        [JsonPropertyName("detail")]
        [JsonConverter(typeof(JsonStringEnumConverter<ImageDetails>))]
        public ImageDetails Detail { get; init; }
    }
}

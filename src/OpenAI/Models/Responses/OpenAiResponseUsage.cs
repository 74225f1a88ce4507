/*
 * Token usage of a responses reply. Counts are nullable so a missing count can be told from zero.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;

/// <summary>
/// Read from OpenAiResponse.Usage. A null count means the provider did not send it; zero means it
/// sent zero.
/// </summary>
public class OpenAiResponseUsage
{
    [JsonPropertyName("input_tokens")]
    public long? InputTokens { get; set; }

    [JsonPropertyName("output_tokens")]
    public long? OutputTokens { get; set; }

    /// <summary>
    /// Taken as sent; nothing here adds input and output to produce it.
    /// </summary>
    [JsonPropertyName("total_tokens")]
    public long? TotalTokens { get; set; }

    /// <summary>
    /// The details object and its count can each be absent. A reader needs to check both
    /// InputDetails and CachedTokens for null.
    /// </summary>
    [JsonPropertyName("input_tokens_details")]
    public OpenAiResponseInputTokensDetails? InputDetails { get; set; }

    [JsonPropertyName("output_tokens_details")]
    public OpenAiResponseOutputTokensDetails? OutputDetails { get; set; }
}

public class OpenAiResponseInputTokensDetails
{
    [JsonPropertyName("cached_tokens")]
    public long? CachedTokens { get; set; }
}

public class OpenAiResponseOutputTokensDetails
{
    [JsonPropertyName("reasoning_tokens")]
    public long? ReasoningTokens { get; set; }
}

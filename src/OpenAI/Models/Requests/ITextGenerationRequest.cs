/*
 * Nullable sampling settings for text generation, plus a list of stop strings.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests;

public interface ITextGenerationRequest
{
    int? MaxTokens { get; }
    float? Temperature { get; }
    float? TopP { get; }
    List<string> Stops { get; }
}

/*
 * Combines a model name, a streaming flag and an ordered list of chat messages.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.ChatCompletions;

public interface IChatCompletionRequest : IModelRequest, IStreamableRequest
{
    List<ChatMessage> Messages { get; }
}

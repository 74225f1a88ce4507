/*
 * Combines a model name, a streaming flag and a list of plain prompt strings.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.Completions;

public interface ICompletionRequest : IModelRequest, IStreamableRequest
{
    List<string> Prompts { get; }
}

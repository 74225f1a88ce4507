/*
 * Chat message content parts, told apart only by their Type string.
 */
namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Shared;

public interface IChatMessageContent
{
    string Type { get; }
}

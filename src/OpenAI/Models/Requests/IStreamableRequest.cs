/*
 * A read-only nullable Stream flag, so a request may leave streaming unset.
 */
namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests;

public interface IStreamableRequest
{
    bool? Stream { get; }
}

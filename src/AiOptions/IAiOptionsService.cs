/*
 * Contract for building the instructions and option groups shown in the editor.
 */
namespace Dorvatix.CMS.AiAssistant.AiOptions;

public interface IAiOptionsService
{
    Result<GetAiOptionsResponse> GetAiOptions();
}

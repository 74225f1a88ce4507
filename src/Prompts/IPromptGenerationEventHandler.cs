/*
 * Hooks called before and after a prompt is generated, each handler carrying an Order number.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public interface IPromptGenerationEventHandler
{
    int Order { get; }

    void OnBeforeGeneratingPrompt(GeneratingPromptEventArgs eventArgs);
    void OnAfterGeneratedPrompt(GeneratedPromptEventArgs eventArgs);
}

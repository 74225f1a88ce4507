/*
 * Event data raised after a prompt is built, pairing the prompt context with the template used;
 * both are fixed at construction.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public class GeneratedPromptEventArgs : EventArgs
{
    public GeneratedPromptEventArgs(PromptContext promptContext, IAiPrompt usedPromptTemplate)
    {
        PromptContext = promptContext;
        PromptTemplate = usedPromptTemplate;
    }

    public PromptContext PromptContext { get; }

    public IAiPrompt PromptTemplate { get; }
}

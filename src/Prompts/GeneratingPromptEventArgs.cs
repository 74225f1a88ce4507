/*
 * Event data raised before a prompt is built; handlers may set PromptTemplate to choose the
 * template, or set Cancel to true to stop generation.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public class GeneratingPromptEventArgs : EventArgs
{
    public GeneratingPromptEventArgs(PromptContext promptContext)
    {
        PromptContext = promptContext;
    }

    public PromptContext PromptContext { get; }

    /// <summary>
    /// The constructor does not set it, so it stays null unless a handler or the caller assigns it.
    /// </summary>
    public IAiPrompt PromptTemplate { get; set; }

    /// <summary>
    /// Gets or sets a value whether to cancel or not to cancel the generation of the prompt. If true is passed in, no prompt will be generated. Default value is false.
    /// </summary>
    public bool Cancel { get; set; }
}

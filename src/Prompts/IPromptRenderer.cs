/*
 * Turns a PromptContext into text, either whole, as instructions only or as contents only; display
 * rendering is opt-in.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public interface IPromptRenderer
{
    string Render(PromptContext promptContext, bool renderForDisplay = false);
    string RenderInstructions(PromptContext promptContext);
    string RenderContents(PromptContext promptContext);
}

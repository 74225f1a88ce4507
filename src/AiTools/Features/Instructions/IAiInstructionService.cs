/*
 * Returns the AI instruction codes either wrapped in a list response or as a bare string sequence.
 * Both calls are synchronous.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Instructions;

public interface IAiInstructionService
{
    /// <summary>
    /// Lists all available AI instruction codes.
    /// </summary>
    ListAiInstructionResponse List();

    /// <summary>
    /// Returns all available AI instruction codes.
    /// </summary>
    IEnumerable<string> GetAll();
}

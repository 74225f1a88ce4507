/*
 * Supplies a fixed set of AI instruction names. GetAll yields them lazily in a set order, and List
 * turns them into a sorted list on the response's Data.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Instructions;

public class AiInstructionService : IAiInstructionService
{
    public ListAiInstructionResponse List()
    {
        var response = new ListAiInstructionResponse
        {
            Data = GetAll().OrderBy(x => x).ToList()
        };

        return response;
    }

    /// <summary>
    /// List sorts these names before returning them, so the order here does not affect the list the
    /// editor receives.
    /// </summary>
    public IEnumerable<string> GetAll()
    {
        yield return "Alt Text";
        yield return "Fix Spelling";
        yield return "Translate";
        yield return "Summarize";
        yield return "Meta Description";
        yield return "Meta Title";
        yield return "Introduction";
        yield return "Suggest";
        yield return "FAQ";
        yield return "Keyword";
    }
}

/*
 * Response type whose Data items are plain instruction-name strings.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Instructions;

public class ListAiInstructionResponse : ListResponse<string>
{
}

/*
 * OrderedIds lists FAQ ids in the wanted order; when omitted, it is an empty list.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class ReorderFaqInput : InputBase
{
    public List<Guid> OrderedIds { get; set; } = [];
}

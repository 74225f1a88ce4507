/*
 * Holds a batch of publish requests as a plain list of PublishItem.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public class PublishBatchInput : List<PublishItem>
{
}

/*
 * A create request carries only the shared content issue id, question and answer.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class CreateFaqInput : UpsertFaqInput
{
}

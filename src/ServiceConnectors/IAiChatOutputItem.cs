/*
 * A chat output item known only by its string Id.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IAiChatOutputItem
{
    string Id { get; }
}

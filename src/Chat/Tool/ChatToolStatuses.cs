/*
 * Status strings that a chat tool result can carry; they are compared as exact text.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class ChatToolStatuses
{
    public const string Ok = "ok";
    public const string Partial = "partial";
    public const string Success = "success";
    public const string Error = "error";
}

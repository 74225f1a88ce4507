/*
 * Lists the kinds of chat work. Message is zero, so an unset kind reads as Message.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal enum ChatWorkKind
{
    Message = 0,
    ManualCompaction = 1,
}

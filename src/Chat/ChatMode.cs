/*
 * The explicit values make General the zero default, and Restricted is one.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

public enum ChatMode
{
    General = 0,
    Restricted = 1
}

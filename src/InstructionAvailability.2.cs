/*
 * Hidden is dropped from the options list, and the others are sent by name.
 */
namespace Dorvatix.CMS.AiAssistant;

public enum InstructionAvailability
{
    Show,
    ShowOnFocus,
    Hidden
}

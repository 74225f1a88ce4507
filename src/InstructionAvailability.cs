/*
 * How an instruction appears in the editor; AiOptionsService drops Hidden instructions entirely.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant;

public enum InstructionAvailability
{
    Show,
    ShowOnFocus,
    Hidden
}

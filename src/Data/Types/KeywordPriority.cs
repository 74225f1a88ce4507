/*
 * Keyword priority stored as a byte: Primary is 0 and Secondary is 1.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum KeywordPriority : byte
{
    Primary = 0,
    Secondary = 1
}

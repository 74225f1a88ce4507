/*
 * Broad kind of content item; Unknown is the zero default value.
 */
namespace Dorvatix.CMS.AiAssistant;

internal enum BaseContentType
{
    Unknown,
    Page,
    Block,
    Media
}

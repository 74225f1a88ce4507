/*
 * How a text value came to be: generated, translated, user-edited or pre-existing.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum GenerationType
{
    GeneratedFromImage,
    GeneratedFromTranslation,
    UserEdited,
    Existing
}

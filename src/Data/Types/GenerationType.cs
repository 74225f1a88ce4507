/*
 * How a text value came to be: generated, translated, user-edited or pre-existing.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum GenerationType
{
    GeneratedFromImage,
    GeneratedFromTranslation,
    UserEdited,
    Existing,
    // The names the text generator and the chat report use for the same stored values.
    AutomaticallyGenerated = GeneratedFromImage,
    Translate = GeneratedFromTranslation,
    ManuallyChanged = UserEdited,
    Manual = UserEdited
}

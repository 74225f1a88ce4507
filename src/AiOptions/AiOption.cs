/*
 * One choice inside an option group sent to the editor (a tone, format or length), named by the
 * registered item's Name.
 */
namespace Dorvatix.CMS.AiAssistant.AiOptions;

public record AiOption
{
    public string Name { get; init; } = string.Empty;
}

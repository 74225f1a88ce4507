/*
 * Describes one group of choices sent to the editor, with a display name, flags for group and
 * option icons, and its options.
 */
namespace Dorvatix.CMS.AiAssistant.AiOptions;

public record AiOptionGroup
{
    public string Name { get; init; }


    public string DisplayName { get; init; }

    public bool HasGroupIcon { get; init; }

    public bool HasOptionIcon { get; init; }

    public IEnumerable<AiOption> Options { get; init; }
}

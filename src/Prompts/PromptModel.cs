/*
 * Carries the resolved prompt inputs; Text and Language default to empty strings, the optional
 * settings to null.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public record PromptModel
{
    public string Text { get; init; } = string.Empty;

    public string Language { get; init; } = string.Empty;

    public string? Tone { get; init; }

    public string? Format { get; init; }

    public string? Length { get; init; }

    public int? MaxLength { get; init; }

    public bool IsCustomPrompt { get; init; }
}

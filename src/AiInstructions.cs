/*
 * Groups the string constants for AI instructions: type keys that all begin with Ai, and
 * instruction names that read like labels.
 */
namespace Dorvatix.CMS.AiAssistant;

public static class AiInstructionTypes
{
    public const string Suggestion = "AiSuggestion";
    public const string SuggestionFromSources = "AiSuggestionFromSources";
    public const string SuggestionFromImages = "AiSuggestionFromImages";
    public const string FixSpellingAndGrammar = "AiFixSpellingAndGrammar";
    public const string Translation = "AiTranslation";
}

/// <summary>
/// Unlike the type keys, several of these names contain spaces, such as Fix Spelling, so they must
/// be matched exactly as written.
/// </summary>
public static class AiInstructions
{
    public const string Suggest = "Suggest";
    public const string FixSpelling = "Fix Spelling";
    public const string Translate = "Translate";
    public const string Summarize ="Summarize";
    public const string MetaDescription = "Meta Description";
    public const string MetaTitle = "Meta Title";
    public const string AltText = "Alt Text";
}

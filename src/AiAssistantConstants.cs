/*
 * Shared names for the assistant: the kinds of AI service, the instruction type identifiers and
 * the instruction names.
 */
namespace Dorvatix.CMS.AiAssistant;

public enum AiServiceType
{
    TextGeneration,
    Vision
}



/// <summary>
/// Type identifiers all start with Ai, which keeps them apart from the shorter names in
/// AiInstructions.
/// </summary>
public static class AiInstructionTypes
{
    public const string Suggestion = "AiSuggestion";
    public const string SuggestionFromSources = "AiSuggestionFromSources";
    public const string SuggestionFromImages = "AiSuggestionFromImages";
    public const string FixSpellingAndGrammar = "AiFixSpellingAndGrammar";
    public const string Translation = "AiTranslation";
}

/// <summary>
/// Instruction names; some contain spaces, such as "Fix Spelling", so they are compared as whole
/// strings.
/// </summary>
public static class AiInstructions
{
    public const string Suggest = "Suggest";
    public const string FixSpelling = "Fix Spelling";
    public const string Translate = "Translate";
    public const string Summarize = "Summarize";
    public const string MetaDescription = "Meta Description";
    public const string MetaTitle = "Meta Title";
    public const string Introduction = "Introduction";
    public const string AltText = "Alt Text";
    public const string Faq = "FAQ";
    public const string Keyword = "Keyword";
}

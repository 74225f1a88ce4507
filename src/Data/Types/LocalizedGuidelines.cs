namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// Language-specific guideline text overrides for a specific Site profile and issue type
/// combination. String issue types (titles, descriptions, slugs) carry <c>LengthGuideline</c>
/// and <c>LengthHint</c>.
/// </summary>
public class LocalizedGuidelines
{
    /// <summary>
    /// Language code for which these guidelines and hints apply (e.g. "en", "sv", "de"). This is the
    /// content language (sv, nb, etc), not a country code such as "se".
    /// </summary>
    public string Language { get; set; }

    /// <summary>
    /// Language-specific length guideline for string issue types (title, description, slug),
    /// used to refine AI length target recommendations. Null or empty falls back to the
    /// generic default.
    /// </summary>
    public string LengthGuideline { get; set; } = string.Empty;

    /// <summary>
    /// Language-specific hint for writing titles, metadata descriptions, slugs, etc.
    /// Used in the AI system message for that Site profile and language when generating suggestions.
    /// Null or empty falls back to the default hint for the issue type.
    /// </summary>
    public string LengthHint { get; set; } = string.Empty;
}

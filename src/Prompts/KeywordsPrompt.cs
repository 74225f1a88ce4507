/*
 * Builds the instruction text that asks the model for two keyword lists, Suggested and Related,
 * returned as JSON. The placement read from the request's additional parameters picks the noun in
 * the opening sentence. It also picks which rule blocks are appended after the fixed list and
 * output rules. The constant rule blocks are combined only inside BuildPromptText, and the class
 * keeps no state between calls.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class KeywordsPrompt : IAiPrompt {
    /// <summary>
    /// Key looked up in the request's AdditionalParameters to choose the placement; when the key is
    /// absent, the prompt falls back to Content.
    /// </summary>
    public const string KeywordPlacementKey = "KeywordPlacementKey";
    public AiServiceType AiServiceType => AiServiceType.TextGeneration;
    public string InstructionType => "AiSuggestionFromSources";
    public string Instruction => "Keyword";
    public string InstructionDisplayName => "Keyword";
    public InstructionAvailability InstructionAvailability => InstructionAvailability.Hidden;

    /// <summary>
    /// All four display flags are off, which matches BuildPromptText reading only the placement and
    /// the culture from the request.
    /// </summary>
    public bool ShowTextArea => false;
    public bool ShowTone => false;
    public bool ShowFormat => false;
    public bool ShowLength => false;

    /// <summary>
    /// Used only for the Content placement, and unlike the other placements no extraction rule
    /// block follows it.
    /// </summary>
    private const string _contentTargetCountRules = 
    """
    - Target Count Definition
    + Estimate natural repetition for long-form content
    + Core topics may repeat multiple times
    + Secondary topics may appear once or twice
    + Balance semantic coverage and readability
    + Avoid keyword stuffing
    """;

    private const string _headingsTargetCountRules = 
    """
    - Target Count Definition
    + Keywords should appear sparingly
    + Most keywords should appear once
    + Some keywords may not be suitable for headings
    + Prioritize clarity and scannability
    + Avoid repeating the same keyword across multiple headings
    """;

    /// <summary>
    /// The title is the only placement whose rules cap targetCount at 0 or 1, which turns it into
    /// an include-or-exclude flag.
    /// </summary>
    private const string _titleTargetCountRules = 
    """
    - Target Count Definition
    + targetCount represents the number of times the keyword SHOULD appear in the title text
    + Titles should not repeat keywords
    + Use 1 if the keyword SHOULD be included in the title
    + Use 0 if the keyword SHOULD NOT be included in the title
    + Valid values are only 0 or 1
    """;   
    
    private const string _metaDescriptionTargetCountRules = 
    """
    - Target Count Definition
    + Keywords should appear naturally
    + Maximum one occurrence per keyword
    + Optimize for readability and click-through rate
    """;   

    /// <summary>
    /// Each extraction block is appended right after the target count block of the same placement,
    /// so the model reads the counting rules before the wording rules.
    /// </summary>
    private const string _titleExtractionRules =
    """
    - Extraction Rules
    + Suggested Keywords MUST be exact words or phrases present in the title
    + Do NOT paraphrase, generalize, or expand terms
    + Do NOT introduce new words not found in the title
    + Combine adjacent words into meaningful noun phrases when appropriate
    + Preserve original wording as much as possible
    """;

    private const string _metaDescriptionExtractionRules = 
    """
    - Extraction Rules
    + Suggested Keywords MUST be exact words or phrases present in the meta description
    + Do NOT paraphrase, generalize, or expand keyword terms
    + Do NOT introduce new words within keyword phrases
    + Combine adjacent words into meaningful noun phrases when appropriate
    + Preserve original wording as much as possible
    + Title may be used to validate alignment, not to restrict extraction
    """;  
    
    private const string _headingsExtractionRules =
    """
    - Extraction Rules
    + Suggested Keywords MUST be exact words or phrases present in the headings
    + Do NOT paraphrase, generalize, or expand terms
    + Do NOT introduce new words not found in the headings
    + Combine adjacent words into meaningful noun phrases when appropriate
    + Preserve original wording as much as possible
    """;


    /// <summary>
    /// Assembles the prompt in three steps: the placement noun, then the shared list, global and
    /// output rules with the JSON shape, then the placement rule blocks. For example, with
    /// placement Title and an English culture the text starts "Analyze the title below and generate
    /// two distinct keyword lists in English" and ends with the title target count and extraction
    /// blocks.
    /// </summary>
    public virtual string BuildPromptText(AiRequestModel model) {
        var keywordPlacement = model.AdditionalParameters.TryGetValue(KeywordPlacementKey, out var value)
                ? value
                : KeywordPlacement.Content;

        var promptText = new StringBuilder("Analyze the ");
        // Content, and any value not listed, maps to "content", which matches the final else
        // branch below.
        promptText.Append(keywordPlacement switch {
            KeywordPlacement.Headings => "headings",
            KeywordPlacement.Title => "title",
            KeywordPlacement.MetaDescription => "meta description",
            _ => "content"
        });
        // The JSON sample tells the model that each suggested keyword is an object with keyword
        // and targetCount, while related keywords are plain strings; the target count block
        // appended below defines what targetCount means for the placement.
        promptText.Append(
            $" below and generate two distinct keyword lists in {model.CultureInfo.EnglishName}: Suggested Keywords and Related Keywords. \n" +
            "- Suggested Keywords \n" +
            "+ Best represent the core topics of the content \n" +
            "+ Are suitable for SEO, tagging, or summarization \n" +
            "+ MUST be extracted from the source text\n" +
            "+ Prefer noun phrases (1–4 words) \n" +
            "- Related Keywords\n" +
            "+ MUST be closely derived from the source text concepts\n" +
            "+ Prefer combinations or refinements of words already present\n" +
            "+ Avoid broad SaaS, enterprise, or marketing category terms\n" +
            "+ Avoid abstract business phrases (e.g., \"solutions\", \"tools\", \"software\")\n" +
            "+ Focus on semantic neighbors, not market generalizations\n" +
            "+ Related Keywords MUST be composable from at least one Suggested Keyword\n" +
            "- Global Rules \n" +
            "+ No duplicates within or across lists \n" +
            "+ No stop words or generic filler terms \n" +
            "+ Order each list by relevance (most relevant first) \n" +
            "- Output Rules\n" +
            "+ Do NOT use markdown\n" +
            "+ Do NOT wrap the output in ``` or ```json\n" +
            "+ Do NOT include explanations or comments\n" +
            "+ Output Format (JSON only): { \n" +
            "\"suggestedKeywords\": [\n" +
            "    { \"keyword\": \"\", \"targetCount\": 0 }\n" +
            "  ],\n" +
            "\"relatedKeywords\": [\"related keyword example\"]\n" +
            "}\n");
        
        // The checks mirror the switch above, so the noun and the rule blocks always refer to the
        // same placement; AppendLine puts each block on its own line.
        if (keywordPlacement is KeywordPlacement.Headings) {
            promptText.AppendLine(_headingsTargetCountRules);
            promptText.AppendLine(_headingsExtractionRules);
        }
        else if(keywordPlacement is KeywordPlacement.Title ) {
            promptText.AppendLine(_titleTargetCountRules);
            promptText.AppendLine(_titleExtractionRules);
        }
        else if(keywordPlacement is KeywordPlacement.MetaDescription) {
            promptText.AppendLine(_metaDescriptionTargetCountRules);
            promptText.AppendLine(_metaDescriptionExtractionRules);
        }
        else {
            promptText.AppendLine(_contentTargetCountRules);
        }
            
        return promptText.ToString();
    }
}

/*
 * Shape of the JSON reply expected from the AI service; both lists start empty, so a reply without
 * them yields no keywords.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;

public class SuggestKeywordsResult
{
    public List<KeywordModel> SuggestedKeywords { get; set; } = new();
    public List<string> RelatedKeywords { get; set; } = new();

    public class KeywordModel
    {
        public string Keyword { get; set; } = string.Empty;
        public int TargetCount { get; set; }
    }
}

/*
 * Adds a target keyword to the SEO context, storing both the raw keyword and a normalized form
 * produced by the same normalizer used for page text.
 */
using System.Collections.Generic;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;

public class TargetKeywordPageAssessmentContext : KeywordPageAssessmentContext
{
    public TargetKeywordPageAssessmentContext(ContentReference contentReference, string contentLanguage, string previewUrl, string publicUrl, string previewHtml, string targetKeyword) : base(contentReference, contentLanguage, previewUrl, publicUrl, previewHtml)
    {
        TargetKeyword = targetKeyword;
        NormalizedTargetKeyword = StringHelpers.Normalize(targetKeyword);
    }

    public string TargetKeyword { get; }
    public string NormalizedTargetKeyword { get; }
    
    // Derived from NormalizedTargetKeyword - computed on demand
    public List<string> NormalizedTargetKeywordWords => _targetKeywordWords ??= NormalizedTargetKeyword.TokenizeWords();
    private List<string> _targetKeywordWords;
}

/*
 * Finds the in-process analyzer for an issue type among all registered analyzers, returning the
 * first match in registration order or null when none handles that type.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal class TextPropertyIssueAnalyzerResolver : ITextPropertyIssueAnalyzerResolver
{
    private readonly IEnumerable<ITextPropertyIssueAnalyzer> _analyzers;

    public TextPropertyIssueAnalyzerResolver(IEnumerable<ITextPropertyIssueAnalyzer> analyzers)
    {
        _analyzers = analyzers;
    }
    
    public ITextPropertyIssueAnalyzer GetByContentIssueType(ContentIssueType contentIssueType)
    {
        return _analyzers.FirstOrDefault(x => x.ContentIssueType == contentIssueType);
    }
}

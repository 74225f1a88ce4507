/*
 * Routes issue reports to an outside provider chosen by name. Resolve finds the first analyzer
 * whose ProviderName matches exactly, and ReportIssue passes the content, issue type and language
 * on to it, returning its issue and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

public class DelegatingExternalTextPropertyIssueAnalyzer
{
    private readonly IEnumerable<IExternalTextPropertyIssueAnalyzer> _textPropertyIssueAnalyzers;

    public DelegatingExternalTextPropertyIssueAnalyzer(IEnumerable<IExternalTextPropertyIssueAnalyzer> textPropertyIssueAnalyzers)
    {
        _textPropertyIssueAnalyzers = textPropertyIssueAnalyzers;
    }

    public IExternalTextPropertyIssueAnalyzer Resolve(string providerName)
    {
        return _textPropertyIssueAnalyzers.FirstOrDefault(x => x.ProviderName == providerName);
    }

    public TextIssue ReportIssue(Guid contentGuid, ContentIssueType contentIssueType, string language, string providerName, out int itemCount)
    {
        // The out value must be set before the early return, so an unknown provider yields null
        // with a count of zero.
        itemCount = 0;
        var analyzer = Resolve(providerName);
        if (analyzer == null)
        {
            return null;
        }
        
        return analyzer.ReportIssue(contentGuid, contentIssueType, language, out itemCount);
    }    
}

/*
 * Picks one of the registered external analyzers by provider name and forwards the issue report to
 * it; when no analyzer matches, it returns null with an item count of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

public class DelegatingExternalPropertyIssueAnalyzer
{
    private readonly IEnumerable<IExternalPropertyIssueAnalyzer> _propertyIssueAnalyzers;

    public DelegatingExternalPropertyIssueAnalyzer(IEnumerable<IExternalPropertyIssueAnalyzer> propertyIssueAnalyzers)
    {
        _propertyIssueAnalyzers = propertyIssueAnalyzers;
    }

    public IExternalPropertyIssueAnalyzer? Resolve(string providerName)
    {
        // When several analyzers share a provider name, the first match wins; the comparison is
        // ordinal and case-sensitive.
        return _propertyIssueAnalyzers.FirstOrDefault(x => x.ProviderName == providerName);
    }

    public Issue? ReportIssue(Guid contentGuid, ContentIssueType contentIssueType, string language, string? providerName, out int itemCount)
    {
        // Set before the lookup so the out value is zero on the no-analyzer path.
        itemCount = 0;
        var analyzer = Resolve(providerName!);

        if (analyzer == null)
        {
            return null;
        }

        return analyzer.ReportIssue(contentGuid, contentIssueType, language, out itemCount);
    }
}

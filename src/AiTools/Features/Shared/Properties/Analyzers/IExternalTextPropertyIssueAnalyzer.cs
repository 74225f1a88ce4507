/*
 * Contract for an outside provider, picked by ProviderName, that reports a content item's text
 * issue and item count.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

public interface IExternalTextPropertyIssueAnalyzer
{
    string ProviderName { get; }

    TextIssue ReportIssue(Guid contentGuid, ContentIssueType contentIssueType, string language, out int itemCount);
}

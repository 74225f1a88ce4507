/*
 * Builds one issue from a content GUID, an issue type and a language instead of from property
 * data. It returns an item count through an out parameter, and ProviderName names the source.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

public interface IExternalPropertyIssueAnalyzer
{
    string ProviderName { get; }

    /// <summary>
    /// Builds one external content issue from external page context.
    /// </summary>
    Issue ReportIssue(Guid contentGuid, ContentIssueType contentIssueType, string language, out int itemCount);
}

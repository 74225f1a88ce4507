/*
 * Contract for analyzers that check a target property's text for one issue type and report an
 * issue with a count.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal interface ITextPropertyIssueAnalyzer
{
    ContentIssueType ContentIssueType { get; }

    TextIssue ReportIssue(IEnumerable<PropertyDataPair.SourceProperty> sourceProperties, PropertyData targetPropertyData, out int itemCount);
}

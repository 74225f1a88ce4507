/*
 * Builds one Issue for its own ContentIssueType from the source properties and a target property,
 * and returns an item count through an out parameter.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal interface IPropertyIssueAnalyzer
{
    ContentIssueType ContentIssueType { get; }

    Issue ReportIssue(IEnumerable<PropertyDataPair.SourceProperty> sourceProperties, PropertyData targetPropertyData, out int itemCount);
}

/*
 * Returns one flag for a target property, judged against a set of source properties.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal interface IAiAssistantIssueAnalyzer
{
    bool GetAiAssistantIssues(IEnumerable<PropertyDataPair.SourceProperty> sourceData, PropertyData targetPropertyData);
}

/*
 * Reports alt text issues for a source property against a target, using a shared
 * RoutedImageUrlCache. It also returns an item count through an out parameter.
 */
using EPiServer.Core;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal interface IAltTextPropertyIssueAnalyzer
{
    IEnumerable<AltTextIssue> ReportIssues(PropertyDataPair.SourceProperty sourceProperty, PropertyData targetPropertyData, RoutedImageUrlCache routedImageUrls, out int itemCount);
}

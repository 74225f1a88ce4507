/*
 * Finds the images lacking alt text behind a property's source value (rich text, a content
 * reference, a URL or a URL string), optionally against the paired target property.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal interface IAltTextIssueAnalyzer
{
    IEnumerable<AltTextIssue> GetAltTextIssues(object sourceData, PropertyData? targetPropertyData);
    IEnumerable<AltTextIssue> GetAltTextIssues(ContentReference contentReference);
    IEnumerable<AltTextIssue> GetAltTextIssues(string url);
    IEnumerable<AltTextIssue> GetAltTextIssues(XhtmlString xhtmlString);
}

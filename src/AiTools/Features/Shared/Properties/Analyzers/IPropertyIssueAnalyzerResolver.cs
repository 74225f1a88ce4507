/*
 * Selects the built-in analyzer for a content issue type. Each IPropertyIssueAnalyzer exposes its
 * own ContentIssueType, which such a lookup can match on.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal interface IPropertyIssueAnalyzerResolver
{
    /// <summary>
    /// Returns the built-in property analyzer that handles the specified issue type.
    /// </summary>
    IPropertyIssueAnalyzer GetByContentIssueType(ContentIssueType contentIssueType);
}

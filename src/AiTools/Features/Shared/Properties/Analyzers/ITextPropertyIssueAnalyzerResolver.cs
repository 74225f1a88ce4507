/*
 * Looks up the property analyzer registered for a given issue type.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal interface ITextPropertyIssueAnalyzerResolver
{
    ITextPropertyIssueAnalyzer GetByContentIssueType(ContentIssueType contentIssueType);
}

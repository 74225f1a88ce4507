/*
 * The meta title property issue analyzer, resolvable by its own type.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal interface IMetaTitlePropertyIssueAnalyzer : IPropertyIssueAnalyzer
{
}

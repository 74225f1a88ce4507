/*
 * Gives the base property analyzer the meta title issue validator for judging values, and tags the
 * issues it reports with the MetaTitle issue type.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal class MetaTitlePropertyIssueAnalyzer : PropertyIssueAnalyzer, IMetaTitlePropertyIssueAnalyzer
{
    public MetaTitlePropertyIssueAnalyzer(IMetaTitleIssueValidator metaTitleIssueValidator) : base(metaTitleIssueValidator)
    {
    }

    public override ContentIssueType ContentIssueType => ContentIssueType.MetaTitle;
}

/*
 * Gives the base property analyzer the meta description issue validator for judging values, and
 * tags the issues it reports with the MetaDescription issue type.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal class MetaDescriptionPropertyIssueAnalyzer : PropertyIssueAnalyzer, IMetaDescriptionPropertyIssueAnalyzer
{
    public MetaDescriptionPropertyIssueAnalyzer(IMetaDescriptionIssueValidator metaDescriptionIssueValidator) : base(metaDescriptionIssueValidator)
    {
    }

    public override ContentIssueType ContentIssueType => ContentIssueType.MetaDescription;
}

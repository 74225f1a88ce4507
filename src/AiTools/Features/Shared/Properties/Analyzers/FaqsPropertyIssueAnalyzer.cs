/*
 * Gives the base property analyzer the FAQ issue validator for judging values, and tags the issues
 * it reports with the Faq issue type.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal class FaqsPropertyIssueAnalyzer : PropertyIssueAnalyzer, IFaqsPropertyIssueAnalyzer
{
    public FaqsPropertyIssueAnalyzer(IFaqIssueValidator faqIssueValidator) : base(faqIssueValidator)
    {
    }

    public override ContentIssueType ContentIssueType => ContentIssueType.Faq;
}

/*
 * Applies the shared length check to meta titles, using whatever criteria its LengthCriteria
 * property holds.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

internal class MetaTitleIssueValidator : MetadataIssueValidatorBase, IMetaTitleIssueValidator
{
    // The criteria come from the configured MetaTitle options; nothing else sets them.
    public MetaTitleIssueValidator(DorvatixOptions options) => LengthCriteria = options.AiAssistantOptions.MetaTitle.LengthCriteria;

    public override int Priority => 100;
    public override ContentIssueType ContentIssueType => ContentIssueType.MetaTitle;
    protected override IEnumerable<LengthCriterion> LengthCriteria { get; set; }
}

/*
 * Applies the shared length check to meta descriptions, using the criteria held in its
 * LengthCriteria property.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

internal class MetaDescriptionIssueValidator : MetadataIssueValidatorBase, IMetaDescriptionIssueValidator
{
    // The criteria come from the configured MetaDescription options; nothing else sets them.
    public MetaDescriptionIssueValidator(DorvatixOptions options) => LengthCriteria = options.AiAssistantOptions.MetaDescription.LengthCriteria;

    public override int Priority => 100;
    public override ContentIssueType ContentIssueType => ContentIssueType.MetaDescription;
    protected override IEnumerable<LengthCriterion> LengthCriteria { get; set; }
}

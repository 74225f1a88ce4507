/*
 * Shared base for content-issue publishers: after a fix is written, UpdateContentIssue closes the
 * issue record and updates the per-page link records. It re-validates the published value to
 * decide whether the pages still count the issue as open. For shared-block issues it spreads that
 * flag to every page that uses the same block property.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.Core.Internal;
using EPiServer.PlugIn;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public abstract class ContentIssuePublisherBase
{
    private readonly IIssueValidatorService _issueValidator;
    private readonly IContentIssueRepository _contentIssueRepository;
    private readonly IIssuePageContentIssueRepository _issuePageContentIssueRepository;

    protected ContentIssuePublisherBase(
        ILocalizationService localizationService,
        IIssueValidatorService issueValidator,
        IContentIssueRepository contentIssueRepository,
        IIssuePageContentIssueRepository issuePageContentIssueRepository)
    {
        _issueValidator = issueValidator;
        _contentIssueRepository = contentIssueRepository;
        _issuePageContentIssueRepository = issuePageContentIssueRepository;
        LocalizationService = localizationService;
    }

    protected ILocalizationService LocalizationService { get; }

    public async Task UpdateContentIssue(ContentIssue contentIssue, object propertyValue)
    {
        // The issue itself is always set to Resolved, and its message, severity, suggestion and
        // generation type are cleared, whatever the validation below finds.
        var properties = new Dictionary<string, object>
        {
            { nameof(ContentIssue.Status), ContentIssueStatus.Resolved },
            { nameof(ContentIssue.Message), null! },
            { nameof(ContentIssue.MessageSeverity), null! },
            { nameof(ContentIssue.SuggestedText), null! },
            { nameof(ContentIssue.GenerationType), null! }
        };

        var result = _issueValidator.Validate((ContentIssueType)contentIssue.ContentIssueType, propertyValue);
        // A null validation result counts as resolved, just like an explicit Resolved result.
        bool isResolved = result == null || result.Type == IssueValidationType.Resolved;

        await _contentIssueRepository.UpdateByIdAsync(contentIssue.Id, properties);

        // Shared-block issues must carry TargetContentId and TargetPropertyName, because the
        // null-forgiving reads below throw when TargetContentId is null.
        if (ContentIssueHelpers.IsSharedBlockContentIssue(contentIssue))
        {
            // propagate the publish state to all other pages with the same shared block
            await _issuePageContentIssueRepository.UpdateSameTargetsAsync(
                contentIssue.TargetContentId!.Value,
                contentIssue.TargetPropertyName!,
                contentIssue.OwnerContentLanguage,
                isResolved);
        }
        else
        {
            // Other issues update only the link rows of this one issue.
            await _issuePageContentIssueRepository.UpdateByContentIssueId(contentIssue.Id, isResolved);
        }
    }
}

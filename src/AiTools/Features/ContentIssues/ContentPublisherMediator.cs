/*
 * Publishes a batch of content-issue fixes by grouping the items by each issue's ProviderName and
 * calling each matching IContentIssuePublisher once with its whole group. All issues are loaded up
 * front in one repository call. Items whose issue is missing, or whose provider has no publisher,
 * get an error model and aren't published. The returned list therefore mixes error entries with
 * publisher results.
 */
using System.Linq.Expressions;
using System.Security.Principal;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

internal class ContentPublisherMediator
{
    private readonly IContentIssueRepository _contentIssueRepository;
    private readonly ILocalizationService _localizationService;
    private readonly IEnumerable<IContentIssuePublisher> _contentIssuePublishers;

    public ContentPublisherMediator(
        IContentIssueRepository contentIssueRepository,
        ILocalizationService localizationService,
        IEnumerable<IContentIssuePublisher> contentIssuePublishers)
    {
        _contentIssueRepository = contentIssueRepository;
        _localizationService = localizationService;
        _contentIssuePublishers = contentIssuePublishers;
    }

    public async Task<IEnumerable<ContentIssueModel>> PublishManyAsync(
        IEnumerable<PublishItem> publishItems,
        IPrincipal? principal = null,
        CancellationToken cancellationToken = default)
    {
        var publishResults = new List<ContentIssueModel>();
        var contentIssues = await _contentIssueRepository.GetListByIdsAsync(publishItems.Select(x => x.Id));
        var contentIssueById = contentIssues.ToDictionary(x => x.Id, x => x);
        // ToDictionary throws if two registered publishers share a ProviderName.
        var publishersByName = _contentIssuePublishers.ToDictionary(x => x.ProviderName, x => x);
        var contentItemsByProviderName = new Dictionary<string, List<PublishContentItem>>();

        foreach (var publishItem in publishItems)
        {
            // ensure content issue exists
            if (!contentIssueById.TryGetValue(publishItem.Id, out var contentIssue) || contentIssue is null)
            {
                publishResults.Add(new ContentIssueModel
                {
                    Id = publishItem.Id,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.ContentIssueNotFound)
                });

                continue;
            }

            // ensure publisher exists
            var providerName = contentIssue.ProviderName ?? string.Empty;
            // With UseSuggestedText the stored suggestion is used, or an empty string when there
            // is none; otherwise the caller's Text is taken as given.
            var text = publishItem.UseSuggestedText ? contentIssue.SuggestedText ?? string.Empty : publishItem.Text;

            // add publish items to a grouped by provider name
            if (contentItemsByProviderName.TryGetValue(providerName, out var contentItems))
            {
                // A group is only created after its publisher has been found, so later items for
                // that provider skip the lookup.
                contentItems.Add(new PublishContentItem(contentIssue, text));
            }
            else if (!publishersByName.ContainsKey(providerName))
            {
                publishResults.Add(new ContentIssueModel
                {
                    Id = publishItem.Id,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.PublisherNotFound)
                });
            }
            else
            {
                // Items with the same issue Id aren't merged; each one becomes its own entry in
                // the group.
                contentItemsByProviderName.Add(providerName, [
                    new PublishContentItem(contentIssue, text)
                ]);
            }
        }

        // publish by calling specific provider publisher once
        foreach (var kvp in contentItemsByProviderName)
        {
            string providerName = kvp.Key;
            var publishContentItems = kvp.Value;

            // ensure publisher exists
            if (publishersByName.TryGetValue(providerName, out var publisher))
            {
                // The lookup above always succeeds here, because groups exist only for known
                // publishers. The principal and cancellation token pass through unchanged, and the
                // principal is null unless the caller supplies one.
                var results = await publisher.PublishManyAsync(publishContentItems, principal, cancellationToken);

                publishResults.AddRange(results);
            }
        }

        // Error entries come first, in input order, followed by each publisher's results.
        return publishResults;
    }
}

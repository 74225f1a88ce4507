/*
 * Handles the target keywords of one content page in one language. ListAsync reads per-version
 * keyword rows, keyed by the content reference's ID, WorkID, language and provider. Create and
 * update instead resolve an audit page record from the same reference and work on that page's
 * keyword rows. Both reload all of the page's keywords first and reject a case-insensitive
 * duplicate name or a second primary keyword, returning IsSuccess false with a localized message
 * instead of throwing. Update also resets the stored scores of the changed keyword, and delete
 * works from the keyword id alone.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using EPiServer.Core;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;

/// <summary>
/// The audit page repository is passed to KeywordServiceBase, whose GetOrCreateAuditPageAsync gives
/// create and update the page whose keywords they check.
/// </summary>
internal class TargetKeywordService(
    ITargetKeywordRepository targetKeywordRepository,
    IAuditPageRepository auditPageRepository,
    ITargetKeywordVersionRepository targetKeywordVersionRepository,
    ILocalizationService localizationService) : KeywordServiceBase(auditPageRepository), ITargetKeywordService
{
    private readonly ITargetKeywordRepository _targetKeywordRepository = targetKeywordRepository;
    private readonly ITargetKeywordVersionRepository _targetKeywordVersionRepository = targetKeywordVersionRepository;
    private readonly ILocalizationService _localizationService = localizationService;

    public async Task<ListTargetKeywordsResponse> ListAsync(ListTargetKeywordsInput input, CancellationToken cancellationToken = default)
    {
        // ContentLink is parsed as a content reference string, and its WorkID is part of the
        // lookup key, so the list is tied to one version of the content rather than only its ID.
        var contentReference = new ContentReference(input.ContentLink);

        var result = await _targetKeywordVersionRepository.GetManyAsync(contentReference.ID, contentReference.WorkID, input.Language, contentReference.ProviderName, cancellationToken);

        return new ListTargetKeywordsResponse
        {
            Data = [.. result.OrderBy(x => x.Priority).ThenBy(x => x.SortOrder)]
        };
    }

    public async Task<CreateTargetKeywordResponse> CreateAsync(CreateTargetKeywordInput input, CancellationToken cancellationToken = default)
    {
        var contentReference = new ContentReference(input.ContentLink);

        var auditPage = await GetOrCreateAuditPageAsync(contentReference, input.Language, cancellationToken);

        // Loads every keyword of the audit page, so the duplicate check and the primary check both
        // run in memory on this one list.
        var existingKeywords = await _targetKeywordRepository.GetManyAsync(auditPage.Id, cancellationToken);

        // The match ignores case, so adding "Running Shoes" fails when "running shoes" exists.
        // This check runs before the primary check, so a duplicate name reports the exists message
        // even when a primary conflict also applies.
        var keyword = existingKeywords.FirstOrDefault(x => string.Equals(x.Keyword, input.Keyword, System.StringComparison.OrdinalIgnoreCase));

        if (keyword != null)
        {
            return new CreateTargetKeywordResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.AuditPageTargetKeyword.AuditPageTargetKeywordExists)
            };
        }

        // Only a new primary keyword is limited; keywords of any other priority are not counted
        // against each other.
        if (input.Priority == KeywordPriority.Primary)
        {
            if (existingKeywords.Any(x => x.Priority == (byte)KeywordPriority.Primary))
            {
                return new CreateTargetKeywordResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.AuditPageTargetKeyword.PrimaryTargetKeywordExists)
                };
            }
        }

        keyword = new TargetKeyword
        {
            Keyword = input.Keyword,
            AuditPageId = auditPage.Id,
            Priority = (byte)input.Priority
        };

        // The repository returns the new id, which is copied onto the entity so the response can
        // carry it.
        var result = await _targetKeywordRepository.InsertAsync(keyword, true, cancellationToken);
        keyword.Id = result;

        return new CreateTargetKeywordResponse
        {
            Data = new TargetKeywordModel
            {
                Id = keyword.Id,
                Keyword = keyword.Keyword,
                Priority = (KeywordPriority)keyword.Priority
            }
        };
    }

    public async Task<UpdateTargetKeywordResponse> UpdateAsync(UpdateTargetKeywordInput input, CancellationToken cancellationToken = default)
    {
        var contentReference = new ContentReference(input.ContentLink);

        var auditPage = await GetOrCreateAuditPageAsync(contentReference, input.Language, cancellationToken);

        var existingKeywords = await _targetKeywordRepository.GetManyAsync(auditPage.Id, cancellationToken);

        // Both lookups search only this page's list, so an id that belongs to another page's
        // keyword is reported as not found.
        var existingKeywordById = existingKeywords.FirstOrDefault(x => x.Id == input.Id);
        // The edited row is excluded, so keeping the same name or only changing its case, for
        // example "seo" to "SEO", passes.
        var existingKeywordByName = existingKeywords.FirstOrDefault(x => x.Id != input.Id && string.Equals(x.Keyword, input.Keyword, System.StringComparison.OrdinalIgnoreCase));

        // The checks run in this order: not found, then name clash, then primary clash. The first
        // failure decides the message and leaves the row unchanged.
        if (existingKeywordById == null)
        {
            return new UpdateTargetKeywordResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.AuditPageTargetKeyword.NotFound)
            };
        }

        if (existingKeywordByName != null)
        {
            return new UpdateTargetKeywordResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.AuditPageTargetKeyword.AuditPageTargetKeywordExists)
            };
        }

        // Excluding the edited row lets a keyword that is already primary be saved again as
        // primary.
        if (input.Priority == KeywordPriority.Primary && existingKeywords.Any(x => x.Id != input.Id && x.Priority == (byte)KeywordPriority.Primary))
        {
            return new UpdateTargetKeywordResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.AuditPageTargetKeyword.PrimaryTargetKeywordExists)
            };
        }

        // The keys are entity property names, and only these two columns change. Priority is
        // stored as an int widened from the enum's byte value.
        var setDictionary = new System.Collections.Generic.Dictionary<string, object>
        {
            {nameof(TargetKeyword.Keyword), input.Keyword },
            {nameof(TargetKeyword.Priority), (int)(byte)input.Priority }
        };
        await _targetKeywordRepository.UpdateByIdAsync(input.Id, setDictionary, cancellationToken);

        // Runs only after the update call has returned, and uses the id of the loaded row, which
        // equals input.Id.
        await _targetKeywordVersionRepository.ResetScoresAsync(existingKeywordById.Id, cancellationToken);

        // The response echoes the input values instead of re-reading the row.
        return new UpdateTargetKeywordResponse
        {
            Data = new TargetKeywordModel
            {
                Id = input.Id,
                Keyword = input.Keyword,
                Priority = input.Priority
            }
        };
    }

    public async Task<DeleteTargetKeywordResponse> DeleteAsync(System.Guid id, CancellationToken cancellationToken = default)
    {
        // Success means the repository reported more than zero affected rows. Zero, for example
        // for an unknown id, yields IsSuccess false with the FailToDelete message, while Data
        // still echoes the id.
        var hasDeleted = await _targetKeywordRepository.DeleteByIdAsync(id, cancellationToken) > 0;

        return new DeleteTargetKeywordResponse
        {
            IsSuccess = hasDeleted,
            Data = id,
            Message = hasDeleted ? null : _localizationService.Translate(() => LocalizationResources.AuditPageTargetKeyword.FailToDelete)
        };
    }
}

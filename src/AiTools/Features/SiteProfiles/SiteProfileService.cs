/*
 * Reports stored quality figures per site and language, limited to what the current principal may
 * see. Every public method first asks the site definition service which sites the principal may
 * publish in for the category. It then restricts languages to enabled branches the principal can
 * edit, queries the profile repository, and maps the projections to response models. The permitted
 * language list is computed once and then kept for the lifetime of the instance.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Languages;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;

internal class SiteProfileService : ISiteProfileService
{
	private readonly ILanguageBranchRepository _languageBranchRepository;
	private readonly ISiteProfileRepository _siteProfileRepository;
	private readonly ISiteDefinitionService _siteDefinitionService;
	private readonly ILocalizationService _localizationService;
	private readonly IPrincipalAccessor _principalAccessor;

	// Cached per instance to avoid calling ListEnabled/QueryEditAccessRights multiple times.
	private List<LanguageBranch>? _languageBranches;

	public SiteProfileService(ILanguageBranchRepository languageBranchRepository, ISiteProfileRepository siteProfileRepository, ISiteDefinitionService siteDefinitionService, ILocalizationService localizationService, IPrincipalAccessor principalAccessor)
	{
		_languageBranchRepository = languageBranchRepository;
		_siteProfileRepository = siteProfileRepository;
		_siteDefinitionService = siteDefinitionService;
		_localizationService = localizationService;
		_principalAccessor = principalAccessor;
	}

	/// <summary>
	/// Built on first access using the principal at that moment, and reused afterwards even if the
	/// principal changes.
	/// </summary>
	private List<LanguageBranch> LanguageBranches => _languageBranches
		??= _languageBranchRepository.ListEnabled()
		.Where(x => x.QueryEditAccessRights(_principalAccessor.Principal)).ToList();

	public async Task<ListSiteProfileResponse> ListAsync(ListSiteProfilesInput input)
	{
		var siteProfiles = await GetUserSiteProfilesAsync(input.SiteDefinitionId, input.Category);
		var lastScannedSiteProfile = await _siteProfileRepository.GetLastScannedSiteProfile(input.SiteDefinitionId, input.Category);

		return new ListSiteProfileResponse
		{
			Data = siteProfiles.Select(x => FromProjectedEntity(x, input.SiteDefinitionId.HasValue))
				.Where(x => x.Language is not null).ToList(),
			LastScanned = lastScannedSiteProfile?.LastScanned
		};
	}

	/// <summary>
	/// Returns an empty result when the principal has no permitted sites, or when the requested
	/// site is not among them; the repository is queried only otherwise.
	/// </summary>
	public async Task<IEnumerable<SiteProfileProjected>> GetUserSiteProfilesAsync(Guid? siteDefinitionId, SiteProfileCategory category)
	{
		var siteProfiles = new List<SiteProfileProjected>();

		var permittedSiteDefinitions = await _siteDefinitionService.GetSitesBasedOnPublishPermissionAsync(category);

		var siteDefinitionsIds = permittedSiteDefinitions.Select(x => x.SiteDefinitionId).ToList();
		if (siteDefinitionsIds.Count > 0)
		{
			// If no site definition is requested, return data for all site definitions.
			if (!siteDefinitionId.HasValue)
			{
				// The list-of-ids overload covers every permitted site at once; the single-id
				// overload below covers just the requested one.
				siteProfiles = await _siteProfileRepository.ProjectManyAsync(siteDefinitionsIds, category, LanguageBranches.Select(x => x.LanguageID));
			}

			/*
			 * If a site definition id is defined, but the current user has permission to view it,
			 * return data for that one. Show an empty result otherwise.
			 */
			else if (siteDefinitionsIds.Contains(siteDefinitionId.Value))
			{
				siteProfiles = await _siteProfileRepository.ProjectManyAsync(siteDefinitionId.Value, category, LanguageBranches.Select(x => x.LanguageID));
			}
			else
			{
				siteProfiles = [];
			}
		}

		return siteProfiles;
	}

	/// <summary>
	/// Unlike GetUserSiteProfilesAsync, this fills gaps: every permitted site and language pair
	/// without a stored profile gets an empty placeholder. For example, with sites A and B,
	/// languages en and sv, and only A/en stored, the result has 4 entries, 3 of them placeholders.
	/// </summary>
	public async Task<IEnumerable<AssessmentSiteProjected>> GetUserAssessmentSiteProfilesAsync(Guid? siteDefinitionId, string? language, CancellationToken cancellationToken = default)
	{
		var permittedSiteDefinitions = await _siteDefinitionService.GetSitesBasedOnPublishPermissionAsync(SiteProfileCategory.Assessment);
		var siteDefinitionIds = permittedSiteDefinitions.Select(x => x.SiteDefinitionId).ToList();
		if (siteDefinitionId.HasValue)
		{
			if (!siteDefinitionIds.Contains(siteDefinitionId.Value))
			{
				return [];
			}

			// Narrows the gap-filling loop to the one requested site.
			siteDefinitionIds = [siteDefinitionId.Value];
		}

		// A null or blank language means all permitted languages. Otherwise matching ignores case,
		// and a language the principal cannot edit yields an empty list, so no placeholders are
		// added.
		var languageIds = LanguageBranches
			.Select(x => x.LanguageID)
			.Where(x => string.IsNullOrWhiteSpace(language) || string.Equals(x, language, StringComparison.OrdinalIgnoreCase))
			.ToList();

		var profiles = await _siteProfileRepository.ProjectAssessmentSitesAsync(siteDefinitionIds, languageIds, cancellationToken);
		// The keys ignore case, so a stored "EN" and a permitted "en" count as the same pair. Add
		// returns false for a pair already present, which stops duplicate placeholders.
		var existingProfileKeys = profiles
			.Select(profile => BuildAssessmentSiteProfileKey(profile.SiteDefinitionId, profile.Language))
			.ToHashSet(StringComparer.OrdinalIgnoreCase);

		foreach (var definitionId in siteDefinitionIds)
		{
			foreach (var languageId in languageIds)
			{
				if (existingProfileKeys.Add(BuildAssessmentSiteProfileKey(definitionId, languageId)))
				{
					profiles.Add(new AssessmentSiteProjected
					{
						SiteDefinitionId = definitionId,
						Language = languageId
					});
				}
			}
		}

		return profiles;
	}

	/// <summary>
	/// Formats the id with "N" (32 hex digits, no hyphens), then a colon, then the language.
	/// Because the id part always has the same length, the keys are unambiguous.
	/// </summary>
	private static string BuildAssessmentSiteProfileKey(Guid siteDefinitionId, string language) =>
		$"{siteDefinitionId:N}:{language}";

	public async Task<GetMainLanguageResponse> GetMainLanguageAsync(GetMainLanguageInput input)
	{
		var siteDefinitionId = input.SiteDefinitionId.Value;
		var category = input.Category.Value;
		var permittedSiteDefinitions = await _siteDefinitionService.GetSitesBasedOnPublishPermissionAsync(category);
		if (!permittedSiteDefinitions.Any(x => x.SiteDefinitionId == siteDefinitionId))
		{
			// An unpermitted site gets the same empty model as a site with no main language, so
			// the caller cannot tell the two apart.
			return new GetMainLanguageResponse { Data = new SiteProfileModel() };
		}

		var languageIds = LanguageBranches.Select(x => x.LanguageID);
		// Takes the first projection flagged as main language; a null flag counts as false.
		var siteProfile = (await _siteProfileRepository
			.ProjectManyAsync(siteDefinitionId, category, languageIds))
			.FirstOrDefault(x => x.IsMainLanguage.GetValueOrDefault() && x.Category == category);

		if (siteProfile is null)
		{
			return new GetMainLanguageResponse { Data = new SiteProfileModel() };
		}

		return new GetMainLanguageResponse
		{
			Data = FromProjectedEntity(siteProfile, true)
		};
	}

	public async Task<UpdateMainLanguageResponse> UpdateMainLanguageAsync(UpdateMainLanguageInput input)
	{
		var siteDefinitionId = input.SiteDefinitionId.Value;
		var mainLanguage = input.MainLanguage;
		var category = input.Category.Value;
		var permittedSiteDefinitions = await _siteDefinitionService.GetSitesBasedOnPublishPermissionAsync(category);
		var validSiteDefinition = permittedSiteDefinitions.Any(x => x.SiteDefinitionId == siteDefinitionId);
		// Compares with ==, which is ordinal and case-sensitive, unlike the language filter in
		// GetUserAssessmentSiteProfilesAsync.
		var validLanguage = LanguageBranches.Any(x => x.LanguageID == mainLanguage);

		if (!validSiteDefinition || !validLanguage)
		{
			return new UpdateMainLanguageResponse
			{
				IsSuccess = false,
				Message = _localizationService.Translate(() => LocalizationResources.SiteProfile.UnableToUpdatePreferredLanguage)
			};
		}

		// Writes first and then reads the row back, so the response reflects what was stored. A
		// missing row after the write is reported with the same failure message.
		await _siteProfileRepository.UpdateMainLanguage(siteDefinitionId, mainLanguage, category);
		var siteProfile = await _siteProfileRepository.ProjectOneAsync(siteDefinitionId, mainLanguage, category);
		if (siteProfile is null)
		{
			return new UpdateMainLanguageResponse
			{
				IsSuccess = false,
				Message = _localizationService.Translate(() => LocalizationResources.SiteProfile.UnableToUpdatePreferredLanguage)
			};
		}

		return new UpdateMainLanguageResponse
		{
			Data = FromProjectedEntity(siteProfile, true)
		};
	}

	/// <summary>
	/// Looks up the language name from ListEnabled on every call, without the edit-rights filter.
	/// For Altit, the counts come from missing, review and generate totals. For any other category,
	/// issue page counts are used and review and generate are 0. For example, 3 unresolved of 10
	/// issue pages gives TotalMissing 3 and TotalItems 10.
	/// </summary>
	private SiteProfileModel FromProjectedEntity(SiteProfileProjected projectedEntity, bool displayPerSiteDefinition)
	{
		var language = _languageBranchRepository.ListEnabled().FirstOrDefault(x => x.LanguageID == projectedEntity.Language);

		return new SiteProfileModel
		{
			Language = language is not null
				? new LanguageModel { LanguageId = projectedEntity.Language, Name = language.Name }
				: null,
			TotalIssues = projectedEntity.TotalIssues,
			TotalMissing = projectedEntity.Category == SiteProfileCategory.Altit
				? projectedEntity.TotalMissing
				: projectedEntity.TotalUnresolvedIssuePages,
			TotalReview = projectedEntity.Category == SiteProfileCategory.Altit ? projectedEntity.TotalReview : 0,
			TotalGenerate = projectedEntity.Category == SiteProfileCategory.Altit ? projectedEntity.TotalGenerate : 0,
			TotalItems = projectedEntity.Category == SiteProfileCategory.Altit
				? projectedEntity.TotalItems
				: projectedEntity.TotalIssuePages,
			Details = displayPerSiteDefinition
				? new SiteProfileDetails
				{
					Id = projectedEntity.Id,
					IsMainLanguage = projectedEntity.IsMainLanguage,
					SiteDefinitionId = projectedEntity.SiteDefinitionId,
					LastScanned = projectedEntity.LastScanned
				}
				: null
		};
	}
}

/*
 * Starts assessment scans for the sites the current user may access, stops them, reports run
 * statuses, and relays the latest results and paged error lists from the analyzer client. A scan
 * request first passes the license check and a one-run-at-a-time guard. It then resolves internal
 * sites that accept the Assessment category, brings the assessment site profiles into line with
 * those sites, and narrows them to the requested language and the profiles the user may access.
 * Each remaining profile is queued on the shared scanner, which is started once. The stop, status,
 * latest-scan and error paths each rebuild the user's allowed site profile ids and pass them on or
 * filter by them.
 */
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.DataAbstraction;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;

internal class AssessmentScannerService : IAssessmentScannerService
{
	/// <summary>
	/// Caps how many latest-scan lookups reach the analyzer client at once; with ten profiles, four
	/// requests run and the other six wait on the semaphore.
	/// </summary>
	private const int MaxConcurrentLatestScanRequests = 4;
	private readonly ISiteProfileService siteProfile;
	private readonly ISiteProfileRepository siteProfileRepository;
	private readonly ISiteProvider siteProvider;
	private readonly ILanguageBranchRepository languageBranchRepository;
	private readonly ILocalizationService localization;
	private readonly LicenseValidator licenseValidator;
	/// <summary>
	/// Holds the run state shared by every call here: ScanSiteAsync queues into it and starts it,
	/// while StopAsync and the status reads query the same instance.
	/// </summary>
	private readonly Scanners.AssessmentScanner scanner;
	private readonly SiteProfileSynchronizer siteProfileSynchronizer;
	private readonly IAnalyzerScanRunClient analyzerScanRunClient;
	private readonly ILogger<AssessmentScannerService> log;

	public AssessmentScannerService(
		ISiteProfileService siteProfileService,
		ISiteProfileRepository siteProfileRepository,
		ISiteProvider siteProvider,
		ILanguageBranchRepository languageBranchRepository,
		ILocalizationService localizationService,
		LicenseValidator licenseValidator,
		Scanners.AssessmentScanner assessmentScanner,
		SiteProfileSynchronizer siteProfileSynchronizer,
		IAnalyzerScanRunClient scanRunClient,
		ILogger<AssessmentScannerService> logger)
	{
		siteProfile = siteProfileService;
		this.siteProfileRepository = siteProfileRepository;
		this.siteProvider = siteProvider;
		this.languageBranchRepository = languageBranchRepository;
		localization = localizationService;
		this.licenseValidator = licenseValidator;
		scanner = assessmentScanner;
		this.siteProfileSynchronizer = siteProfileSynchronizer;
		analyzerScanRunClient = scanRunClient;
		log = logger;
	}

	/// <summary>
	/// A busy scanner, invalid assessment types or an unknown site id each produce a failed
	/// response rather than an exception; the license check runs first and is not caught here.
	/// </summary>
	public async Task<ScanAssessmentResponse> ScanSiteAsync(ScanAssessmentSiteRequest input)
	{
		await licenseValidator.EnsureSiteAssessmentFeatureAsync();

		if (scanner.HasActiveRun())
		{
			return CreateFailedScanAssessmentResponse(
				localization.Translate(() => LocalizationResources.Scanner.Assessment.AssessmentRunAlreadyInProgress));
		}

		if (!TryValidateAssessmentTypes(input.AssessmentTypes, out AssessmentType[] assessmentTypes, out string validationMessage))
		{
			return CreateFailedScanAssessmentResponse(validationMessage);
		}

		List<Site> sitesToScan = [];

		// With an id, only that site is considered, and it must be internal and accept
		// assessments; without an id, every such site is a candidate.
		if (input.SiteDefinitionId is Guid siteDefinitionId)
		{
			var site = await siteProvider.GetByIdAsync(siteDefinitionId);

			if (site is not null && !site.IsExternal && SupportsAssessment(site))
			{
				sitesToScan.Add(site);
			}
		}
		else
		{
			sitesToScan = [.. (await siteProvider.GetAllAsync())
				.Where(x => !x.IsExternal)
				.Where(SupportsAssessment)];
		}

		// An id that resolved to nothing, or to an external or non-assessment site, ends the
		// request here; with no id, an empty site list falls through to a successful response with
		// no data.
		if (input.SiteDefinitionId is not null && sitesToScan.Count == 0)
		{
			return CreateFailedScanAssessmentResponse(
				string.Format(
					localization.Translate(() => LocalizationResources.Scanner.SiteHasThisIdNotFound),
					input.SiteDefinitionId));
		}

		// Syncing comes before filtering, so new sites already have profiles and orphaned profiles
		// are gone when targets are picked.
		List<SiteProfile> siteProfilesAvailableToScan = await SyncAssessmentSiteProfilesAsync();
		Dictionary<Guid, Site> sitesToScanById = sitesToScan.ToDictionary(x => x.Id);
		IEnumerable<AssessmentSiteProjected> userSiteProfiles = await siteProfile.GetUserAssessmentSiteProfilesAsync(input.SiteDefinitionId, input.Language);
		// Null profile ids are dropped, so user rows without a stored profile grant nothing.
		HashSet<Guid> allowedSiteProfileIds = [.. userSiteProfiles.Select(x => x.SiteProfileId).OfType<Guid>()];

		// A profile is kept only if its site was chosen above, its language matches
		// case-insensitively when one was requested (blank means all languages), and the user may
		// access it; with "en", profiles in "EN" and "en" stay and "sv" is dropped.
		List<SiteProfile> siteProfilesToScan = [.. siteProfilesAvailableToScan
			.Where(x => sitesToScanById.ContainsKey(x.SiteDefinitionId))
			.Where(x => string.IsNullOrWhiteSpace(input.Language) || string.Equals(x.Language, input.Language, StringComparison.OrdinalIgnoreCase))
			.Where(x => allowedSiteProfileIds.Contains(x.Id))];

		List<AssessmentScanStatus> statuses = [];

		foreach (SiteProfile targetSiteProfile in siteProfilesToScan)
		{
			AssessmentScanStatus? status;

			try
			{
				// The indexer always finds the site, because the first filter kept only profiles
				// whose site id is a key of the dictionary.
				status = await scanner.EnqueueSiteProfileContextAsync(
					sitesToScanById[targetSiteProfile.SiteDefinitionId],
					targetSiteProfile,
					localization.GetUiLanguage(),
					assessmentTypes);
			}
			catch (Exception ex)
			{
				// Profiles queued before the failure are still started, so those scans run even
				// though the response reports failure.
				if (statuses.Count > 0)
				{
					scanner.StartScanning();
				}

				// The response lists the statuses already queued and a message naming the language
				// of the profile that failed.
				ScanAssessmentResponse partialResponse = CreateScanAssessmentResponse(statuses);
				partialResponse.IsSuccess = false;
				partialResponse.Message = "Could not start the scan for "
					+ targetSiteProfile.Language
					+ ": "
					+ ex.Message;

				return partialResponse;
			}

			// A null status means nothing was queued for that profile, so it is left out of the
			// response and does not cause a start.
			if (status is not null)
			{
				statuses.Add(status);
			}
		}

		// StartScanning runs once, after all profiles are queued, and only if at least one was
		// queued.
		if (statuses.Count > 0)
		{
			scanner.StartScanning();
		}

		return CreateScanAssessmentResponse(statuses);
	}

	public async Task<ScanAssessmentResponse> StopAsync(StopAssessmentScanInput input)
	{
		// A missing or empty run id gets the same answer as a run with nothing left to stop.
		if (input.RunId is not Guid runId || runId == Guid.Empty)
		{
			return CreateFailedScanAssessmentResponse(
				localization.Translate(() => LocalizationResources.Scanner.Assessment.NoActiveAssessmentRunsToStop));
		}

		IEnumerable<AssessmentSiteProjected> userSiteProfiles = await siteProfile.GetUserAssessmentSiteProfilesAsync();
		HashSet<Guid> allowedSiteProfileIds = [.. userSiteProfiles.Select(profile => profile.SiteProfileId)];

		// The user's allowed ids go along with the run id; an empty list of stopped statuses
		// becomes the failed "nothing to stop" response.
		List<AssessmentScanStatus> stopped = await scanner.StopAsync(runId, allowedSiteProfileIds);

		return stopped.Count == 0
			? CreateFailedScanAssessmentResponse(
				localization.Translate(() => LocalizationResources.Scanner.Assessment.NoActiveAssessmentRunsToStop))
			: CreateScanAssessmentResponse(stopped);
	}

	public Task<bool> HasActiveRunAsync(
		CancellationToken cancellationToken = default)
	{
		return Task.FromResult(scanner.HasActiveRun());
	}

	public async Task<GetLatestAssessmentScansResponse> GetLatestScansAsync(
		CancellationToken cancellationToken = default)
	{
		IEnumerable<AssessmentSiteProjected> userSiteProfiles =
			await siteProfile.GetUserAssessmentSiteProfilesAsync(cancellationToken: cancellationToken);

		using SemaphoreSlim concurrency = new(MaxConcurrentLatestScanRequests);
		// Empty ids are skipped and duplicates collapsed, so each profile is queried once; all
		// lookups start together and the semaphore throttles them. Failed lookups come back as
		// null and are filtered out, so one bad profile does not fail the response.
		AnalyzerScanRun?[] scans = await Task.WhenAll(
			userSiteProfiles
				.Select(profile => profile.SiteProfileId)
				.Where(profileId => profileId != Guid.Empty)
				.Distinct()
				.Select(profileId => GetLatestScanForProfileAsync(
					profileId,
					concurrency,
					cancellationToken)));

		return new GetLatestAssessmentScansResponse
		{
			Data = [.. scans.OfType<AnalyzerScanRun>()]
		};
	}

	private async Task<AnalyzerScanRun?> GetLatestScanForProfileAsync(
		Guid profileId,
		SemaphoreSlim concurrency,
		CancellationToken cancellationToken)
	{
		// The wait sits outside the try, so Release only runs after a slot was actually taken; a
		// cancellation during the wait throws without releasing.
		await concurrency.WaitAsync(cancellationToken);
		try
		{
			cancellationToken.ThrowIfCancellationRequested();
			return await analyzerScanRunClient.GetLatestAsync(profileId, cancellationToken);
		}
		catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
		{
			throw;
		}
		catch (Exception ex)
		{
			log.LogWarning(
				ex,
				"Failed to get the latest Analyzer scan for site profile {SiteProfileId}.",
				profileId);
			return null;
		}
		finally
		{
			concurrency.Release();
		}
	}

	public async Task<GetAssessmentScannerStatusesResponse> GetSiteScannerStatuses(GetAssessmentScannerStatusesRequest request)
	{
		IEnumerable<AssessmentSiteProjected> userSiteProfiles = await siteProfile.GetUserAssessmentSiteProfilesAsync();
		HashSet<Guid> allowedSiteProfileIds = [.. userSiteProfiles.Select(profile => profile.SiteProfileId)];

		List<AssessmentScanStatus> statuses = await scanner.GetStatusListAsync();

		// Statuses without a site profile id, or whose profile the user may not access, are never
		// returned.
		return new GetAssessmentScannerStatusesResponse
		{
			Data = [.. statuses.Where(status => status.SiteProfileId is Guid siteProfileId && allowedSiteProfileIds.Contains(siteProfileId))]
		};
	}

	public async Task<GetAssessmentScanErrorsResponse> GetScanErrorsAsync(
		GetAssessmentScanErrorsRequest request,
		CancellationToken cancellationToken = default)
	{
		IEnumerable<AssessmentSiteProjected> userSiteProfiles =
			await siteProfile.GetUserAssessmentSiteProfilesAsync(cancellationToken: cancellationToken);
		// An empty id and a profile outside the user's set raise the same not-found error as a
		// missing scan, so callers cannot tell these cases apart.
		if (request.SiteProfileId == Guid.Empty ||
			!userSiteProfiles.Any(profile => profile.SiteProfileId == request.SiteProfileId))
		{
			throw new EntityNotFoundException("The scan was not found.");
		}

		// A null page from the client is also reported as not found; otherwise the paging fields
		// are copied through unchanged.
		AnalyzerScanErrorPage page = await analyzerScanRunClient
			.GetErrorsAsync(request, cancellationToken)
			?? throw new EntityNotFoundException("The scan was not found.");

		return new GetAssessmentScanErrorsResponse
		{
			Data = page.Items,
			TotalCount = page.TotalCount,
			PageSize = page.PageSize,
			PageNumber = page.PageNumber,
			TotalPages = page.TotalPages
		};
	}

	/// <summary>
	/// Deletes assessment profiles whose site is no longer an eligible internal site, syncs
	/// profiles for each eligible site, then reloads so the result reflects both steps. Profiles of
	/// other categories are never touched.
	/// </summary>
	private async Task<List<SiteProfile>> SyncAssessmentSiteProfilesAsync()
	{
		List<SiteProfile> allSiteProfiles = await siteProfileRepository.GetAllAsync();
		List<Site> internalSites = [.. (await siteProvider.GetAllAsync()).Where(x => !x.IsExternal).Where(SupportsAssessment)];
		HashSet<Guid> allSiteIds = [.. internalSites.Select(x => x.Id)];

		// Identify assessment profiles to delete (site no longer exists)
		List<SiteProfile> profilesToDelete = [];
		List<SiteProfile> siteProfilesToScan = [];

		foreach (SiteProfile profile in allSiteProfiles)
		{
			if ((SiteProfileCategory)profile.Category != SiteProfileCategory.Assessment)
			{
				continue;
			}

			if (allSiteIds.Contains(profile.SiteDefinitionId))
			{
				siteProfilesToScan.Add(profile);
			}
			else
			{
				// Assessment profile whose site no longer exists - mark for deletion
				profilesToDelete.Add(profile);
			}
		}

		// Delete orphaned assessment profiles before syncing
		if (profilesToDelete.Count > 0)
		{
			await siteProfileSynchronizer.DeleteSiteProfilesAsync(profilesToDelete);
		}

		// Sync assessment profiles for each site (handles SiteName updates and new sites)
		foreach (Site internalSite in internalSites)
		{
			// The main language comes from the site's existing assessment profile marked as main;
			// a new site has none and falls back to the first enabled language.
			string mainLanguage = GetMainLanguage(siteProfilesToScan, internalSite);
			await siteProfileSynchronizer.SyncSiteProfilesAsync(
				internalSite,
				mainLanguage,
				[SiteProfileCategory.Assessment]);
		}

		// Profiles are read again rather than reusing siteProfilesToScan, because the sync may
		// have added profiles.
		return [.. (await siteProfileRepository.GetAllAsync())
			.Where(x => (SiteProfileCategory)x.Category == SiteProfileCategory.Assessment && allSiteIds.Contains(x.SiteDefinitionId))];
	}

	private static bool SupportsAssessment(Site site)
	{
		// A null SupportedCategories means no restriction, so the site accepts Assessment.
		return site.SupportedCategories is null ||
			site.SupportedCategories.Contains(SiteProfileCategory.Assessment);
	}

	private string GetMainLanguage(List<SiteProfile> siteProfiles, Site site)
	{
		return siteProfiles.FirstOrDefault(x => x.SiteDefinitionId == site.Id && x.IsMainLanguage)?.Language
			?? GetDefaultLanguage();
	}

	private string GetDefaultLanguage()
	{
		IList<LanguageBranch> languages = languageBranchRepository.ListEnabled();
		// With no enabled language this throws, which aborts the whole sync and the scan request;
		// otherwise the first enabled language in repository order is the default.
		if (languages.Count == 0)
		{
			throw new EntityNotFoundException(localization.Translate(() => LocalizationResources.Scanner.LanguageNotFound));
		}

		return languages[0].LanguageID;
	}

	private bool TryValidateAssessmentTypes(
		IEnumerable<AssessmentType> assessmentTypes,
		out AssessmentType[] result,
		out string message)
	{
		// Null input is treated as empty, and duplicates collapse, so [1, 1, 2] becomes [1, 2].
		AssessmentType[] requestedAssessmentTypes = assessmentTypes?.Distinct().ToArray() ?? [];

		if (requestedAssessmentTypes.Length == 0)
		{
			result = [];
			message = localization.Translate(() => LocalizationResources.Scanner.Assessment.AssessmentTypeRequired);
			return false;
		}

		// Enum.IsDefined catches integers cast into the enum that name no member; 99 and 100 would
		// be reported as "99,100" in the message.
		AssessmentType[] invalidValues = [.. requestedAssessmentTypes.Where(x => !Enum.IsDefined(typeof(AssessmentType), x))];

		if (invalidValues.Length > 0)
		{
			result = [];
			message = string.Format(
				localization.Translate(() => LocalizationResources.Scanner.Assessment.InvalidAssessmentTypeValues),
				string.Join(",", invalidValues.Select(x => (int)x)));

			return false;
		}

		result = requestedAssessmentTypes;
		message = string.Empty;
		return true;
	}

	private ScanAssessmentResponse CreateScanAssessmentResponse(IEnumerable<AssessmentScanStatus> statuses)
	{
		return new ScanAssessmentResponse
		{
			Data = [.. statuses.Select(CreateScanAssessmentModel)],
		};
	}

	private static ScanAssessmentResponse CreateFailedScanAssessmentResponse(string message)
	{
		return new ScanAssessmentResponse
		{
			IsSuccess = false,
			Message = message,
			Data = []
		};
	}

	/// <summary>
	/// Missing site profile or site ids map to Guid.Empty, and LastScanned uses the completion time
	/// or, for runs still going, the last update.
	/// </summary>
	private static ScanAssessmentModel CreateScanAssessmentModel(AssessmentScanStatus status)
	{
		return new ScanAssessmentModel
		{
			Id = status.SiteProfileId ?? Guid.Empty,
			RunId = status.RunId,
			ScanId = status.ScanId,
			SiteDefinitionId = status.SiteId ?? Guid.Empty,
			Language = status.Language,
			AssessmentTypes = [.. status.AssessmentTypes.Keys],
			TotalPages = status.TotalPages,
			TotalItems = status.TotalItems,
			TotalSuccess = status.TotalSuccess,
			TotalScannedItems = status.TotalScannedItems,
			TotalSkipped = status.TotalSkipped,
			LastScanned = status.Completed ?? status.Updated,
			SiteName = status.SiteName,
		};
	}
}

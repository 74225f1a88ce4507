/*
 * Reconciles one site's stored profiles with every enabled language times each requested category,
 * matching profiles by KeyBuilder.SiteKey. Wanted profiles with no stored match are inserted,
 * stored ones that are still wanted get their main-language flag and scan time refreshed, and the
 * rest are deleted together with their content issues, in that order. Failures are logged and
 * rethrown, and on success the profiles are reloaded from the repository.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.ServiceLocation;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal class SiteProfileSynchronizer
{
    private readonly ILanguageBranchRepository _languageBranchRepository;
    private readonly IIssuePageContentIssueRepository _issuePageContentIssueRepository;
    private readonly ISiteProfileRepository _siteProfileRepository;

    public SiteProfileSynchronizer(
        ILanguageBranchRepository languageBranchRepository,
        IIssuePageContentIssueRepository issuePageContentIssueRepository,
        ISiteProfileRepository siteProfileRepository)
    {
        _languageBranchRepository = languageBranchRepository;
        _issuePageContentIssueRepository = issuePageContentIssueRepository;
        _siteProfileRepository = siteProfileRepository;
    }

    public async Task<IEnumerable<SiteProfile>> SyncSiteProfilesAsync(Site site, string mainLanguage, params SiteProfileCategory[] categories)
    {
        try
        {
            var siteProfilesToInsert = new List<SiteProfile>();
            var siteProfilesToUpdate = new List<SiteProfile>();
            var siteProfilesToDelete = new List<SiteProfile>();
            var siteProfiles = new Dictionary<string, SiteProfile>();
            var languages = _languageBranchRepository.ListEnabled();

            // Without this guard an empty language list would leave the wanted set empty, and
            // every stored profile would then be deleted along with its issues.
            if (languages.Count == 0)
            {
                throw new InvalidOperationException("Cannot synchronize site profiles because no enabled languages were found.");
            }

            // Stored profiles are fetched once and reused both for the insert check and for the
            // split between update and delete.
            var existingSiteProfiles = await _siteProfileRepository.GetManyAsync(site.Id, categories);

            foreach (var language in languages)
            {
                foreach (var category in categories)
                {
                    var siteKey = KeyBuilder.SiteKey(site.Id, language.LanguageID, category);
                    var siteProfile = new SiteProfile
                    {
                        SiteDefinitionId = site.Id,
                        Language = language.LanguageID,
                        IsMainLanguage = string.Equals(mainLanguage, language.LanguageID, StringComparison.OrdinalIgnoreCase),
                        Category = (int)category
                    };

                    // TryAdd keeps the first profile when keys repeat, for example when the same
                    // category is passed twice, instead of throwing as Add would.
                    siteProfiles.TryAdd(siteKey, siteProfile);

                    // insert site profile if not already stored in database
                    if (existingSiteProfiles.All(x => siteKey != KeyBuilder.SiteKey(x.SiteDefinitionId, x.Language, (SiteProfileCategory)x.Category)))
                    {
                        siteProfilesToInsert.Add(siteProfile);
                    }
                }
            }

            foreach (var siteProfile in existingSiteProfiles)
            {
                var siteKey = KeyBuilder.SiteKey(siteProfile.SiteDefinitionId, siteProfile.Language, (SiteProfileCategory)siteProfile.Category);
                // Stored profiles still in the wanted set are kept and get IsMainLanguage
                // recomputed case-insensitively, so with main language "en" a stored "EN" profile
                // becomes main. All other stored profiles are stale.
                if (siteProfiles.ContainsKey(siteKey))
                {
                    siteProfile.IsMainLanguage = string.Equals(mainLanguage, siteProfile.Language, StringComparison.OrdinalIgnoreCase);
                    siteProfilesToUpdate.Add(siteProfile);
                }
                else
                {
                    siteProfilesToDelete.Add(siteProfile);
                }
            }

            foreach (var siteProfile in siteProfilesToInsert)
            {
                await InsertSiteProfileAsync(siteProfile);
            }

            foreach (var siteProfile in siteProfilesToUpdate)
            {
                await UpdateSiteProfileAsync(siteProfile);
            }

            if (siteProfilesToDelete.Count > 0)
            {
                await DeleteSiteProfilesAsync(siteProfilesToDelete);
            }

            // The return value is read again rather than built from the lists, so it reflects what
            // the repository holds after the writes.
            return await _siteProfileRepository.GetManyAsync(site.Id, categories);
        }
        catch (Exception ex)
        {
            var msg = $"Cannot sync site profiles: {ex.Message}";
            // The message goes both to the log collector and to the error log, and throw; rethrows
            // the original exception with its stack trace.
            ServiceLocator.Current.GetInstance<ILogCollector>()?.AppendLine(msg);
            LogManager.GetLogger(typeof(IssueScanner)).Error(msg, ex);

            throw;
        }
    }

    public async Task InsertSiteProfileAsync(SiteProfile siteProfile)
    {
        // LastScanned is stamped before the Id check, so a profile that already has an Id is
        // changed in memory but not written.
        siteProfile.LastScanned = DateTimeOffset.Now;

        if (siteProfile.Id != Guid.Empty)
        {
            return;
        }

        await _siteProfileRepository.InsertAsync(siteProfile);
    }

    public async Task UpdateSiteProfileAsync(SiteProfile siteProfile)
    {
        if (siteProfile.Id == Guid.Empty)
        {
            return;
        }

        var values = new Dictionary<string, object>
        {
            { nameof(SiteProfile.IsMainLanguage), siteProfile.IsMainLanguage },
            { nameof(SiteProfile.LastScanned), DateTimeOffset.Now }
        };

        await _siteProfileRepository.UpdateByIdAsync(siteProfile.Id, values);
    }

    public async Task DeleteSiteProfilesAsync(IEnumerable<SiteProfile> siteProfiles)
    {
        // Ids are collected into an array first, and issues are deleted by those ids before the
        // profiles, so no issue is left referring to a deleted profile.
        var ids = siteProfiles.Select(x => x.Id).ToArray();

        // First, delete issues
        await _issuePageContentIssueRepository.DeleteManyAsync(ids);

        // Then, delete site profiles
        await _siteProfileRepository.BulkDeleteAsync(siteProfiles);
    }
}

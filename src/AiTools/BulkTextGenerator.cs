/*
 * Queues AI text generation for missing page texts and starts it, but only after the current user
 * and the resolved AI connector pass the licence checks. GenerateTextAsync first limits the
 * request to issue-scanner categories and to languages the current principal may edit. It then
 * loads the matching site profiles, reads each profile's content issues and queues one task per
 * profile on the shared TextGenerator. The generator is started only after every profile is
 * queued, and its statuses for the requested site and categories are returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools
{
    internal class BulkTextGenerator : IBulkTextGenerator
    {
        private readonly TextGenerator _textGenerator;
        private readonly ISiteProfileRepository _siteProfileRepository;
        private readonly IContentIssueRepository _contentIssueRepository;
        private readonly IAiServiceConnectorResolver _serviceConnectorResolver;
        private readonly LicenseValidator _licenseValidator;
        private readonly ILanguageBranchRepository _languageBranchRepository;
        private readonly EPiServer.Security.IPrincipalAccessor _principalAccessor;

        public BulkTextGenerator(
            TextGenerator textGenerator,
            ISiteProfileRepository siteProfileRepository,
            IContentIssueRepository contentIssueRepository,
            IAiServiceConnectorResolver serviceConnectorResolver,
            LicenseValidator licenseValidator,
            ILanguageBranchRepository languageBranchRepository,
            EPiServer.Security.IPrincipalAccessor principalAccessor)
        {
            _textGenerator = textGenerator;
            _siteProfileRepository = siteProfileRepository;
            _contentIssueRepository = contentIssueRepository;
            _serviceConnectorResolver = serviceConnectorResolver;
            _licenseValidator = licenseValidator;
            this._languageBranchRepository = languageBranchRepository;
            _principalAccessor = principalAccessor;
        }

        /// <summary>
        /// Recomputed on every access, so each enumeration reads the enabled language branches
        /// again and checks them against the current principal.
        /// </summary>
        private IEnumerable<string> Languages => _languageBranchRepository.ListEnabled()
                .Where(x => x.QueryEditAccessRights(this._principalAccessor.Principal))
                .Select(x => x.LanguageID);

        public async Task<Dictionary<string, TextGeneratorStatusModel>> GenerateTextAsync(
            System.Guid? siteDefinitionId = null,
            string language = null,
            bool shouldPublish = false,
            bool shouldRegenerate = false,
            SiteProfileCategory[] categories = null)
        {
            // Both licence checks come before anything is read or queued. The second check needs
            // the AI connector, so the connector is resolved between them.
            string email = PrincipalHelpers.GetEmailOrUsername();
            await this._licenseValidator.EnsureAuthorizedUsersFeatureAsync(email);

            var aiConnector = await this._serviceConnectorResolver.ResolveAsync();
            await this._licenseValidator.EnsureBringYourOwnAiFeatureAsync(aiConnector);

            // Caller categories are intersected with the issue-scanner set. If none qualify, the
            // empty array is passed on as it is rather than replaced by the full set.
            if (categories == null || categories.Length == 0)
            {
                categories = SiteProfileCategoryExtensions.IssueScannerCategories;
            }
            else
            {
                // Ensure only allowable categories are selected
                categories = categories.Where(x => x.IsIssueScannerCategory()).ToArray();
            }

            // Starts empty, so a named language that isn't enabled or editable yields no languages
            // instead of widening to all of them.
            IEnumerable<string> languages = System.Array.Empty<string>();
            if (string.IsNullOrWhiteSpace(language))
            {
                languages = this.Languages;
            }
            else if (this.Languages.Contains(language))
            {
                languages = new[] { language };
            }

            var siteProfiles = await this._siteProfileRepository.GetManyAsync(siteDefinitionId, languages, categories);
            foreach (var siteProfile in siteProfiles)
            {
                // Ignored and published issues are loaded too, so each task receives every issue
                // of the profile's types.
                var issueTypes = ((SiteProfileCategory)siteProfile.Category).ToContentIssueTypes();
                var contentIssues = await this._contentIssueRepository.GetManyAsync(issueTypes, siteProfile.Id);
                // The third argument is the inverse of shouldRegenerate, so passing true sends
                // false.
                await this._textGenerator.EnqueueSiteProfileTaskAsync(siteProfile, contentIssues, !shouldRegenerate, true, shouldPublish, isInteractive: false);
            }

            await this._textGenerator.StartAsync(shouldPublish, isInteractive: false);

            // The statuses are filtered by site and the narrowed categories only, not by language.
            var statuses = await this._textGenerator.GetStatusesAsync(siteDefinitionId, categories);
            return statuses;
        }
    }
}

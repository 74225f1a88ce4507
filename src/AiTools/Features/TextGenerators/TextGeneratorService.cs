/*
 * Implements the job operations behind the text generator endpoints on top of a shared
 * TextGenerator. Starting and stopping both resolve the site profiles for a site, a language set
 * and a single category, then act on each profile. Generating first runs two license checks, loads
 * the content issues per profile and queues them, then starts the generator without awaiting it.
 * All three operations end by reading the current statuses for the site and category, so the
 * response shows the state right after the change.
 */
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.TextGenerators
{
    internal class TextGeneratorService : ITextGeneratorService
    {
        private readonly AiTools.Features.Shared.TextGenerators.TextGenerator _textGenerator;
        private readonly ISiteProfileRepository _siteProfileRepository;
        private readonly IContentIssueRepository _contentIssueRepository;
        private readonly IAiServiceConnectorResolver _serviceConnectorResolver;
        private readonly LicenseValidator _licenseValidator;
        private readonly ILanguageBranchRepository _languageBranchRepository;
        private readonly IPrincipalAccessor _principalAccessor;

        public TextGeneratorService(
            AiTools.Features.Shared.TextGenerators.TextGenerator textGenerator,
            ISiteProfileRepository siteProfileRepository,
            IContentIssueRepository contentIssueRepository,
            IAiServiceConnectorResolver serviceConnectorResolver,
            LicenseValidator licenseValidator,
            ILanguageBranchRepository languageBranchRepository,
            IPrincipalAccessor principalAccessor)
        {
            _textGenerator = textGenerator;
            _siteProfileRepository = siteProfileRepository;
            _contentIssueRepository = contentIssueRepository;
            _serviceConnectorResolver = serviceConnectorResolver;
            _licenseValidator = licenseValidator;
            _languageBranchRepository = languageBranchRepository;
            _principalAccessor = principalAccessor;
        }

        /// <summary>
        /// Recomputed on every read: the IDs of enabled language branches the current principal may
        /// edit.
        /// </summary>
        private List<string> Languages
        {
            get
            {
                return _languageBranchRepository.ListEnabled()
                    .Where(x => x.QueryEditAccessRights(_principalAccessor.Principal))
                    .Select(x => x.LanguageID)
                    .ToList();
            }
        }

        public async Task<GetTextGeneratorStatusesResponse> GetStatusesAsync(GetTextGeneratorStatusesInput input, CancellationToken cancellationToken = default)
        {
            var response = new GetTextGeneratorStatusesResponse();
            // Statuses ignore language and are read for the site and the single requested
            // category.
            response.Data = await _textGenerator.GetStatusesAsync(input.SiteDefinitionId, [input.Category.Value]);
            return response;
        }

        public async Task<GenerateTextResponse> GenerateTextAsync(GenerateTextInput input, CancellationToken cancellationToken = default)
        {
            var userName = PrincipalHelpers.GetEmailOrUsername();
            // The user license check runs before the AI connector is resolved and checked, and
            // both come before any profile is loaded or queued.
            await _licenseValidator.EnsureAuthorizedUsersFeatureAsync(userName);

            var aiServiceConnector = await _serviceConnectorResolver.ResolveAsync();
            await _licenseValidator.EnsureBringYourOwnAiFeatureAsync(aiServiceConnector);

            var siteProfiles = await _siteProfileRepository.GetManyAsync(input.SiteDefinitionId, this.GetSiteProfileLanguages(input.Language), [input.Category.Value], cancellationToken: cancellationToken);
            var contentIssueType = input.Category.Value.ToContentIssueTypes();

            foreach (var siteProfile in siteProfiles)
            {
                // Each profile gets its own issue lookup, filtered by the category's issue types.
                var contentIssues = await _contentIssueRepository.GetManyAsync(contentIssueType, siteProfile.Id, !input.ShouldRegenerate);

                await _textGenerator.EnqueueSiteProfileTaskAsync(
                    siteProfile,
                    contentIssues,
                    !input.ShouldRegenerate,
                    saveSuggestedText: true,
                    shouldPublish: input.ShouldPublish,
                    isInteractive: false);
            }

            // StartAsync is not awaited and its task is discarded, so the request returns while
            // the generator runs and nothing here observes its completion or errors.
            _ = _textGenerator.StartAsync(shouldPublish: input.ShouldPublish, isInteractive: false);

            var response = new GenerateTextResponse();
            response.Data = await _textGenerator.GetStatusesAsync(input.SiteDefinitionId, [input.Category.Value]);
            return response;
        }

        public async Task<StopTextGeneratorResponse> StopTextGeneratorAsync(StopTextGeneratorInput input, CancellationToken cancellationToken = default)
        {
            var siteProfiles = await _siteProfileRepository.GetManyAsync(
                input.SiteDefinitionId,
                this.GetSiteProfileLanguages(input.Language),
                [input.Category.Value],
                cancellationToken: cancellationToken);

            foreach (var siteProfile in siteProfiles)
            {
                // Stop is called synchronously for each profile before statuses are read, so the
                // response reflects the stop requests.
                _textGenerator.Stop(siteProfile);
            }

            var response = new StopTextGeneratorResponse();
            response.Data = await _textGenerator.GetStatusesAsync(input.SiteDefinitionId, [input.Category.Value]);
            return response;
        }

        /// <summary>
        /// Blank input means every editable enabled language, a language in that set means just
        /// that one, and any other value gives an empty list. With editable languages en and sv,
        /// input sv yields [sv] and input de yields [].
        /// </summary>
        private ICollection<string> GetSiteProfileLanguages(string? language)
        {
            var languages = new List<string>();

            if (string.IsNullOrWhiteSpace(language))
            {
                languages = this.Languages;
            }
            else if (this.Languages.Contains(language))
            {
                languages = [language];
            }

            return languages;
        }
    }
}

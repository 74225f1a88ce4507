/*
 * Lists the assessment site profiles the current user may see (optionally one site or one
 * language), each with its internal site's name and URL, the language's display name, the last
 * scan time and one rounded score per assessment type as the site profile query computed it.
 * Profiles whose site is gone or external are left out.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.DataAbstraction;
using UnifiedLanguageModel = Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Languages.LanguageModel;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Sites;

/// <summary>
/// Builds the assessment site list by joining three in-memory sources: the profiles the profile
/// service returns for the optional site and language filters, the non-external sites keyed by id,
/// and the enabled language branches.
/// </summary>
internal sealed class AssessmentSiteService(
    ISiteProfileService siteProfileService,
    ISiteProvider siteProvider,
    ILanguageBranchRepository languageBranchRepository) : IAssessmentSiteService
{
    /// <summary>
    /// Profiles whose site id is not in the internal-site dictionary are dropped first, so the
    /// later indexer lookups cannot miss. The rest sort by site name, then by language id. No
    /// profiles gives an empty Data list.
    /// </summary>
    public async Task<ListAssessmentSiteResponse> ListAsync(ListAssessmentSitesRequest request, CancellationToken cancellationToken = default)
    {
        var profiles = await siteProfileService.GetUserAssessmentSiteProfilesAsync(request.SiteDefinitionId, request.Language, cancellationToken);
        // ToDictionary throws if two sites share an id. External sites are removed before the
        // dictionary is built, so their profiles fail the ContainsKey filter below.
        var sites = (await siteProvider.GetAllAsync()).Where(x => !x.IsExternal).ToDictionary(x => x.Id);
        // Read once per call. Each profile searches this list by LanguageID, and a language with
        // no enabled branch shows its id as its display name.
        var languages = languageBranchRepository.ListEnabled();

        // A profile id of Guid.Empty is reported as null. A site with no URL gets an empty string
        // rather than null.
        return new ListAssessmentSiteResponse
        {
            Data = [.. profiles
                .Where(x => sites.ContainsKey(x.SiteDefinitionId))
                .OrderBy(x => sites[x.SiteDefinitionId].Name)
                .ThenBy(x => x.Language)
                .Select(x => new AssessmentSiteModel
                {
                    SiteProfileId = x.SiteProfileId == Guid.Empty ? null : x.SiteProfileId,
                    SiteDefinitionId = x.SiteDefinitionId,
                    SiteName = sites[x.SiteDefinitionId].Name,
                    SiteUrl = sites[x.SiteDefinitionId].SiteUrl?.ToString() ?? string.Empty,
                    Language = new UnifiedLanguageModel
                    {
                        LanguageId = x.Language,
                        Name = languages.FirstOrDefault(l => l.LanguageID == x.Language)?.Name ?? x.Language
                    },
                    LastScanned = x.LastScanned,
                    AssessmentScores = CreateScores(x)
                })]
        };
    }

    /// <summary>
    /// Always yields five entries in the fixed order SEO, Performance, Accessibility, Security,
    /// Search, even when a score is null.
    /// </summary>
    private static List<AssessmentTypeScoreModel> CreateScores(AssessmentSiteProjected profile) =>
    [
        CreateScore(AssessmentType.Seo, profile.SeoScore),
        CreateScore(AssessmentType.Performance, profile.PerformanceScore),
        CreateScore(AssessmentType.Accessibility, profile.AccessibilityScore),
        CreateScore(AssessmentType.Security, profile.SecurityScore),
        CreateScore(AssessmentType.Search, profile.SearchScore)
    ];

    /// <summary>
    /// Rounds half away from zero, so 72.5 becomes 73, 72.49 becomes 72 and -2.5 becomes -3. A null
    /// score stays null rather than becoming 0.
    /// </summary>
    private static AssessmentTypeScoreModel CreateScore(AssessmentType assessmentType, double? score) => new()
    {
        AssessmentType = assessmentType,
        Score = score is null ? null : (int)Math.Round(score.Value, MidpointRounding.AwayFromZero)
    };
}

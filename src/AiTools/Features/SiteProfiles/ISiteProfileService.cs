/*
 * Reads and updates site profiles for the current user. It covers profiles of one category for a
 * site, visible assessment sites in a given language, a configurable profile list, and a site's
 * main language, which can also be changed. Only the assessment query accepts a cancellation
 * token.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;

/// <summary>
/// GetMainLanguageAsync and UpdateMainLanguageAsync work as a pair on the selected site, with the
/// first reading the value the second stores. The two user queries take a nullable site definition
/// ID.
/// </summary>
public interface ISiteProfileService
{
    /// <summary>
    /// Gets the current user's site profiles of the given category for the requested site.
    /// </summary>
    Task<IEnumerable<SiteProfileProjected>> GetUserSiteProfilesAsync(
        Guid? siteDefinitionId,
        SiteProfileCategory category);

    /// <summary>
    /// Gets visible Assessment sites for the current user and returns them as assessment-site models.
    /// </summary>
    Task<IEnumerable<AssessmentSiteProjected>> GetUserAssessmentSiteProfilesAsync(
        Guid? siteDefinitionId = null,
        string language = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists site profiles using the query configured by input.
    /// </summary>
    Task<ListSiteProfileResponse> ListAsync(ListSiteProfilesInput input);

    /// <summary>
    /// Gets the configured main language for the selected site.
    /// </summary>
    Task<GetMainLanguageResponse> GetMainLanguageAsync(GetMainLanguageInput input);

    /// <summary>
    /// Updates the configured main language for the selected site.
    /// </summary>
    Task<UpdateMainLanguageResponse> UpdateMainLanguageAsync(UpdateMainLanguageInput input);
}

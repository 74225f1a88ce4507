/*
 * Checks the add-on's licence before licensed work. The licence of the configured API key comes
 * from the licence server (LicenseService); every Ensure... method throws LicenseException when
 * the licence is invalid or lacks what the work needs.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.Licensing;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;

public class LicenseValidator(LicenseService licenseService, DorvatixOptions options)
{
    /// <summary>
    /// The user (e-mail or user name) must be one of the licence's authorized users.
    /// </summary>
    public async Task EnsureAuthorizedUsersFeatureAsync(string emailOrUsername)
    {
        var license = await GetValidLicenseAsync();
        if (!license.AuthorizedEmails.Contains(emailOrUsername, StringComparer.OrdinalIgnoreCase))
        {
            throw new LicenseException($"The user '{emailOrUsername}' is not licensed to use the AI Assistant.");
        }
    }

    /// <summary>
    /// The add-on's own AI service needs no more; any other connector needs the bring-your-own-AI feature.
    /// </summary>
    public Task EnsureBringYourOwnAiFeatureAsync(IAiServiceConnector serviceConnector)
        => UseCustomAiServiceConnector(serviceConnector) ? EnsureFeatureAsync(LicenseFeatures.BringYourOwnAI) : Task.CompletedTask;

    public async Task<bool> HasBringYourOwnAiFeatureAsync()
    {
        var response = await licenseService.GetLicenseAsync(options.AiAssistantOptions.ApiKey);
        return response.IsValid && HasFeature(response.License, LicenseFeatures.BringYourOwnAI);
    }

    public bool UseCustomAiServiceConnector(IAiServiceConnector serviceConnector)
        => serviceConnector is not DorvatixAiServiceConnector;

    public Task EnsureLanguageManagerFeatureAsync() => EnsureFeatureAsync(LicenseFeatures.LanguageManager);

    public Task EnsureSeoManagerFeatureAsync() => EnsureFeatureAsync(LicenseFeatures.SeoManager);

    public Task EnsureSiteAssessmentFeatureAsync() => EnsureFeatureAsync(LicenseFeatures.SiteAssessment);

    public Task EnsureTrafficInsightsFeatureAsync() => EnsureFeatureAsync(LicenseFeatures.TrafficInsights);

    private async Task EnsureFeatureAsync(string feature)
    {
        var license = await GetValidLicenseAsync();
        if (!HasFeature(license, feature))
        {
            throw new LicenseException($"The licence does not include the feature '{feature}'.");
        }
    }

    private async Task<License> GetValidLicenseAsync()
    {
        var response = await licenseService.GetLicenseAsync(options.AiAssistantOptions.ApiKey);
        if (!response.IsValid || response.License is null)
        {
            throw new LicenseException(response.ErrorMessage ?? "The AI Assistant licence is not valid.");
        }

        return response.License;
    }

    private static bool HasFeature(License? license, string feature)
        => license?.Features.Contains(feature, StringComparer.OrdinalIgnoreCase) == true;
}

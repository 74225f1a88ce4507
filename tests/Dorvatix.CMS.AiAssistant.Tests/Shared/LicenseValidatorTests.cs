/*
 * Checks LicenseValidator as AddAiAssistant registers it with an empty configuration and no add-on
 * options. In that setup each Ensure method for a licensed feature throws LicenseException with
 * LicenseService.RefusalMessage, and HasBringYourOwnAiFeatureAsync answers false. The second test
 * tells the built-in DorvatixAiServiceConnector apart from the other registered connectors: only a
 * custom one needs the bring-your-own-AI feature.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.Licensing;
using EPiServer.Cms.Shell;
using EPiServer.StandIn;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Shared;

public class LicenseValidatorTests
{
    private static IServiceProvider CreateProvider()
    {
        var services = new ServiceCollection();
        var configuration = new ConfigurationBuilder().Build();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging();
        services.AddCmsStandIn(configuration);
        services.AddCmsUI();
        services.AddAiAssistant();
        return services.BuildServiceProvider();
    }

    private static LicenseValidator CreateValidator() => CreateProvider().GetRequiredService<LicenseValidator>();

    [Fact]
    public async Task Every_licensed_feature_is_refused_when_the_licence_server_refuses()
    {
        var validator = CreateValidator();

        // All five checks start before any is awaited; ThrowsAsync then awaits each task in turn
        // and takes its exception.
        Task[] checks =
        [
            validator.EnsureAuthorizedUsersFeatureAsync("editor@example.com"),
            validator.EnsureLanguageManagerFeatureAsync(),
            validator.EnsureSeoManagerFeatureAsync(),
            validator.EnsureSiteAssessmentFeatureAsync(),
            validator.EnsureTrafficInsightsFeatureAsync(),
        ];

        foreach (var check in checks)
        {
            var exception = await Assert.ThrowsAsync<LicenseException>(() => check);
            Assert.Equal(LicenseService.RefusalMessage, exception.Message);
        }

        // The bring-your-own-AI query answers false instead of throwing.
        Assert.False(await validator.HasBringYourOwnAiFeatureAsync());
    }

    [Fact]
    public async Task Only_a_custom_connector_needs_the_bring_your_own_ai_feature()
    {
        // The validator and the connectors come from one scope, so they share any scoped
        // registrations.
        using var scope = CreateProvider().CreateScope();
        var provider = scope.ServiceProvider;
        var validator = provider.GetRequiredService<LicenseValidator>();
        var connectors = provider.GetServices<IAiServiceConnector>().ToList();
        // Single requires exactly one built-in connector among those registered, and First below
        // requires at least one other.
        var own = connectors.OfType<DorvatixAiServiceConnector>().Single();
        var custom = connectors.First(c => c is not DorvatixAiServiceConnector);

        Assert.False(validator.UseCustomAiServiceConnector(own));
        // The built-in connector needs no licence, so this completes without throwing even though
        // every licensed feature is refused.
        await validator.EnsureBringYourOwnAiFeatureAsync(own);
        Assert.True(validator.UseCustomAiServiceConnector(custom));
        await Assert.ThrowsAsync<LicenseException>(() => validator.EnsureBringYourOwnAiFeatureAsync(custom));
    }
}

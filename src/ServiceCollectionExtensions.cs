/*
 * Entry point that registers the add-on with dependency injection. AddAiAssistant binds the
 * options, asks AiAssistantActivation whether the add-on is enabled and records the answer. It
 * then registers either only the off path or the full chain of builder steps. ReplaceService swaps
 * one implementation registration for another.
 */
using System;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Activation;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.Tones;
using Dorvatix.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant;

public static class ServiceCollectionExtensions
{
    public static AiAssistantBuilder AddAiAssistant(this IServiceCollection services,
        Action<DorvatixOptions> configureOptionsAction = null)
    {
        var builder = new AiAssistantBuilder(services);
        // Options come first because the enabled decision is read from them.
        DorvatixOptions options = builder.AddOptions(configureOptionsAction);
        bool isAiAssistantEnabled = AiAssistantActivation.IsEnabled(options);
        // Registered before branching, so the decision is recorded on both the enabled and
        // disabled paths.
        AiAssistantActivation.Register(isAiAssistantEnabled);

        if (!isAiAssistantEnabled)
        {
            // When disabled, authorization, modules, prompts, tones and data setup are all
            // skipped.
            builder.AddOffPath();
            return builder;
        }

        builder.AddAuthorization(options);
        builder.AddFilters();
        builder.AddServices();
        builder.ConfigureHttpClient();
        builder.AddSettings();
        builder.AddServiceConnectors();
        builder.AddChat();
        builder.AddModule();
        // Each prompt, tone, format and length is added by its own call; the prompt types that the
        // generator attributes set, such as MetaTitlePrompt and FaqPrompt, are among these.
        builder.AddPrompt<SuggestPrompt>();
        builder.AddPrompt<FixSpellingPrompt>();
        builder.AddPrompt<TranslatePrompt>();
        builder.AddPrompt<MetaDescriptionPrompt>();
        builder.AddPrompt<MetaTitlePrompt>();
        builder.AddPrompt<IntroductionPrompt>();
        builder.AddPrompt<AltTextPrompt>();
        builder.AddPrompt<FaqPrompt>();
        builder.AddPrompt<KeywordsPrompt>();
        builder.AddTone<ProfessionalTone>();
        builder.AddTone<EnthusiasticTone>();
        builder.AddTone<InformationalTone>();
        builder.AddFormat<ParagraphFormat>();
        builder.AddFormat<SummaryFormat>();
        builder.AddFormat<ReportFormat>();
        builder.AddLength<ShortLength>();
        builder.AddLength<MediumLength>();
        builder.AddLength<LongLength>();
        builder.AddAiToolsModule();
        builder.AddSqlDb();
        builder.AddDbMigrations();
        builder.AddAiToolsServices();
        builder.AddRepositories();
        builder.AddCaching();
        builder.AddLicensing();
        builder.AddDefaultFaqConfiguration();

        builder.AddAssessments();

        return builder;
    }

#pragma warning disable S6960
    /// <summary>
    /// Removes only the first registration matching both the service and the old implementation
    /// type, leaving others in place. The new one takes the given lifetime, else the removed one's,
    /// else Scoped. Example: replacing a singleton without a lifetime keeps it a singleton.
    /// </summary>
    internal static void ReplaceService<TService, TToReplace, TNew>(
        this IServiceCollection services,
        ServiceLifetime? lifetime = null)
        where TService : class
        where TToReplace : class, TService
        where TNew : class, TService
    {
        ServiceDescriptor descriptor = services.FirstOrDefault(x =>
            x.ServiceType == typeof(TService) && x.ImplementationType == typeof(TToReplace));
        if (descriptor is not null)
        {
            services.Remove(descriptor);
        }

        // Added even when nothing matched, so an absent old registration still yields a new Scoped
        // entry after any existing ones.
        services.Add(new ServiceDescriptor(typeof(TService), typeof(TNew),
            lifetime ?? descriptor?.Lifetime ?? ServiceLifetime.Scoped));
    }
#pragma warning restore S6960
}

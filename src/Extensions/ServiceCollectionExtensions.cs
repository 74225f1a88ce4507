/*
 * Entry point that wires the AI assistant into a service collection: options, authorization
 * policy, services and shell module, then the built-in prompts, tones, formats and lengths. It
 * returns the builder so callers can chain AddPrompt, AddTone, AddFormat or AddLength to register
 * more.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.Tones;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Extensions;

public static class ServiceCollectionExtensions
{
    public static AiAssistantBuilder AddAiAssistant(
        this IServiceCollection services,
        Action<DorvatixOptions>? configureOptionsAction = null,
        Action<AuthorizationPolicyBuilder>? configurePolicy = null)
    {
        var builder = new AiAssistantBuilder(services);
        builder.AddOptions(configureOptionsAction);
        builder.AddAuthorization(configurePolicy);
        builder.AddServices();
        builder.AddModule();

        // Six prompts, three tones, three formats and three lengths are registered, and resolving
        // all instances of each interface yields them in this order.
        builder.AddPrompt<SuggestPrompt>();
        builder.AddPrompt<FixSpellingPrompt>();
        builder.AddPrompt<TranslatePrompt>();
        builder.AddPrompt<MetaDescriptionPrompt>();
        builder.AddPrompt<MetaTitlePrompt>();
        builder.AddPrompt<AltTextPrompt>();

        builder.AddTone<ProfessionalTone>();
        builder.AddTone<EnthusiasticTone>();
        builder.AddTone<InformationalTone>();

        builder.AddFormat<ParagraphFormat>();
        builder.AddFormat<SummaryFormat>();
        builder.AddFormat<ReportFormat>();

        builder.AddLength<ShortLength>();
        builder.AddLength<MediumLength>();
        builder.AddLength<LongLength>();

        return builder;
    }
}

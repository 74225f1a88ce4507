/*
 * Registration helpers for an AiAssistantBuilder: the public methods add prompts, tones, formats
 * and lengths, and the internal ones set up options, services, the shell module and the
 * authorization policy. Each method works on builder.Services, and AddAiAssistant calls the
 * internal ones in turn before adding the defaults.
 */
using Dorvatix.CMS.AiAssistant.AiOptions;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.Media;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Dorvatix.CMS.AiAssistant.Tokens;
using Dorvatix.CMS.AiAssistant.Tones;
using EPiServer.Shell.Modules;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Extensions;

public static class AiAssistantBuilderExtensions
{
    public static AiAssistantBuilder AddPrompt<TAiPrompt>(this AiAssistantBuilder builder)
        where TAiPrompt : class, IAiPrompt
    {
        // Singleton registrations accumulate per interface, so every added prompt is returned when
        // all IAiPrompt instances are requested; adding the same type twice registers it twice.
        builder.Services.AddSingleton<IAiPrompt, TAiPrompt>();

        return builder;
    }

    public static AiAssistantBuilder AddTone<TTone>(this AiAssistantBuilder builder)
        where TTone : class, IAiTone
    {
        builder.Services.AddSingleton<IAiTone, TTone>();

        return builder;
    }

    public static AiAssistantBuilder AddFormat<TFormat>(this AiAssistantBuilder builder)
        where TFormat : class, IAiFormat
    {
        builder.Services.AddSingleton<IAiFormat, TFormat>();

        return builder;
    }

    public static AiAssistantBuilder AddLength<TLength>(this AiAssistantBuilder builder)
        where TLength : class, IAiLength
    {
        builder.Services.AddSingleton<IAiLength, TLength>();

        return builder;
    }

    internal static void AddOptions(
        this AiAssistantBuilder builder,
        Action<DorvatixOptions>? configureAction = null)
    {
        // Binding to the Dorvatix section is registered first, so configureAction, which runs
        // afterwards, overrides the bound values.
        builder.Services.AddOptions<DorvatixOptions>()
            .BindConfiguration(DorvatixOptions.SectionName);

        if (configureAction is not null)
        {
            builder.Services.Configure(configureAction);
        }
    }

    internal static void AddServices(
        this AiAssistantBuilder builder)
    {
        // Most services are scoped, one instance per request; ApiServiceUrlResolver alone is a
        // singleton.
        builder.Services.AddScoped<TextSuggestionService>();
        builder.Services.AddScoped<IPropertyTextLoader, PropertyTextLoader>();
        builder.Services.AddScoped<IPropertyImageLoader, PropertyImageLoader>();
        builder.Services.AddScoped<ITokenParser, PropertyNameTokenParser>();
        builder.Services.AddScoped<IPromptModelBuilder, PromptModelBuilder>();
        builder.Services.AddScoped<ITextSuggestionModelBuilder, TextSuggestionModelBuilder>();
        builder.Services.AddScoped<IAiOptionsService, AiOptionsService>();
        builder.Services.AddSingleton<ApiServiceUrlResolver>();
        builder.Services.AddScoped<IMediaLoader, MediaLoader>();
    }

    internal static void AddModule(
        this AiAssistantBuilder builder)
    {
        builder.Services.Configure<ProtectedModuleOptions>(
            pm =>
            {
                // The name check makes this idempotent and keeps any module entry already
                // configured under the same name, compared case-insensitively.
                if (pm.Items.Any(i => i.Name.Equals("Dorvatix.CMS.AiAssistant", StringComparison.OrdinalIgnoreCase)))
                {
                    return;
                }

                pm.Items.Add(new ModuleDetails { Name = "Dorvatix.CMS.AiAssistant", ResourcePath = "{rootpath}{modulename}" });
            });
    }

    /// <summary>
    /// TrimEntries turns the list into five role names without surrounding spaces, such as
    /// "CmsEditors".
    /// </summary>
    internal static string[] Roles = @"WebEditors, CmsEditors, WebAdmins, CmsAdmins, Administrators"
            .Split(',', StringSplitOptions.TrimEntries);

    /// <summary>
    /// RequireRole grants access when the user is in any one of these roles.
    /// </summary>
    internal static readonly Action<AuthorizationPolicyBuilder> DefaultPolicy = p => p.RequireRole(Roles);

    internal static void AddAuthorization(this AiAssistantBuilder builder,
        Action<AuthorizationPolicyBuilder>? configurePolicy = null)
    {
        builder.Services.AddAuthorization(options =>
        {
            // A supplied configurePolicy replaces the default role rule rather than adding to it;
            // the policy name matches the one AiAssistantAuthorize requires.
            options.AddPolicy("AiAssistantPolicy", configurePolicy ?? DefaultPolicy);
        });
    }
}

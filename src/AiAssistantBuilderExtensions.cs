/*
 * Registers the editor AI add-on's services through extension methods on AiAssistantBuilder, with
 * most components scoped and a few shared singletons. AddOptions binds the "Dorvatix" configuration
 * section and runs any host delegate. It then resolves the result once and returns it, so
 * AddAuthorization can read role lists while services are still being registered. The same
 * instance is registered as a singleton, and the chat conversation store depends on it, so
 * AddOptions must run first. The public Add and Replace methods let a host extend or swap prompts,
 * tones, formats, lengths, connectors, event handlers and the prompt renderer. AddChat can be
 * called more than once, and only its first call registers anything.
 */
using Dorvatix.CMS.AiAssistant.AiOptions;
using Dorvatix.CMS.AiAssistant.AiTools;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Settings;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Chat;
using Dorvatix.CMS.AiAssistant.Chat.Tool;
using Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment;
using Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue;
using Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;
using Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc;
using Dorvatix.CMS.AiAssistant.Chat.Tool.PageContent;
using Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity;
using Dorvatix.CMS.AiAssistant.Chat.Tool.PageMetadata;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.ContentLoaders;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Cookies;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using Dorvatix.CMS.AiAssistant.Media;
using Dorvatix.CMS.AiAssistant.OpenAI;
using Dorvatix.CMS.AiAssistant.OpenAI.Services;
using Dorvatix.CMS.AiAssistant.Pages;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.CMS.AiAssistant.Settings;
using Dorvatix.CMS.AiAssistant.Tokens;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Dorvatix.CMS.AiAssistant.Tones;
using EPiServer.Shell.Modules;
using Dorvatix.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;

namespace Dorvatix.CMS.AiAssistant;

public static class AiAssistantBuilderExtensions
{
    /// <summary>
    /// The returned object is a snapshot taken during registration. Configuration or Configure
    /// calls added to the collection after this method are not reflected in it, or in the singleton
    /// registered from it. The snapshot also decides the static LicenseOptions.Test flag, which is
    /// set from the configured environment name.
    /// </summary>
    internal static DorvatixOptions AddOptions(this AiAssistantBuilder builder, Action<DorvatixOptions>? configureAction = null)
    {
        var optionsBuilder = builder.Services.AddOptions<DorvatixOptions>()
            .BindConfiguration("Dorvatix");

        // Configure actions run in the order they are registered, and this one is added after the
        // configuration binding. So values set in the delegate override the matching values from
        // the "Dorvatix" section.
        if (configureAction != null)
            builder.Services.Configure(configureAction);

        // Build service provider to get options instance
        using var serviceProvider = builder.Services.BuildServiceProvider();
        // Reading Value from the temporary provider runs the binding and the delegate now. The
        // options object stays referenced after the provider is disposed at the end of the method,
        // so it can be registered and returned.
        var dorvatixOptions = serviceProvider.GetRequiredService<IOptions<DorvatixOptions>>().Value;

        // Register options as singleton for direct injection
        builder.Services.AddSingleton(dorvatixOptions);

        // Set license test mode
        LicenseOptions.Test = EnvironmentNames.IsIntegration(dorvatixOptions.AiAssistantOptions.Environment);

        // Callers pass this instance to AddAuthorization, so role lists are fixed at startup.
        return dorvatixOptions;
    }

    internal static void AddServices(this AiAssistantBuilder builder)
    {
        // UsePromptRenderer removes every earlier IPromptRenderer registration. A host that sets
        // its own renderer before AddServices runs is therefore replaced by PromptRenderer, while
        // one set afterwards replaces PromptRenderer.
        builder.UsePromptRenderer<PromptRenderer>();
        builder.Services.AddScoped<IOptimizelyUrlResolver, OptimizelyUrlResolver>();
        builder.Services.AddScoped<TextSuggestionService>();
        builder.Services.AddDataProtection();
        builder.Services.AddAntiforgery();
        builder.Services.AddScoped<SuggestTextContentAccessGuard>();
        builder.Services.AddScoped<AiRequestModelBuilder>();
        builder.Services.AddScoped<IPropertyTextLoader, PropertyTextLoader>();
        builder.Services.AddScoped<IPropertyImageLoader, PropertyImageLoader>();
        builder.Services.AddScoped<ITokenParser, PropertyNameTokenParser>();
        builder.Services.AddScoped<IPromptContextBuilder, PromptContextBuilder>();
        builder.Services.AddScoped<IAiOptionsService, AiOptionsService>();
        builder.Services.AddScoped<IMediaLoader, MediaLoader>();
        builder.Services.AddScoped<ContentMediaLoaderResolver>();
        builder.Services.AddScoped<IAiAttributeTypesResolver, AiAttributeTypesResolver>();
        builder.Services.AddScoped<Dorvatix.CMS.AiAssistant.AiTools.Sites.ISiteProvider, Dorvatix.CMS.AiAssistant.AiTools.Sites.SiteProvider>();
        builder.Services.AddScoped<Dorvatix.CMS.AiAssistant.AiTools.Sites.ISiteContributor, Dorvatix.CMS.AiAssistant.AiTools.Sites.CmsSiteContributor>();
        builder.Services.AddScoped<IOpenAiModelResolver, OpenAiModelResolver>();
        builder.Services.AddScoped<CookiesService>();
        builder.Services.AddScoped<Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions.IPermissionEvaluator, Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions.PermissionEvaluator>();
        builder.Services.AddScoped<ILogCollector, LogCollector>();
        builder.Services.AddScoped<PageHtmlRetriever>();
        builder.Services.AddScoped<PageHeadersRetriever>();
        builder.Services.AddScoped<LanguageSelectorResolver>();
        builder.Services.AddScoped<ICommonDraftContentResolver, CommonDraftContentResolver>();
        builder.Services.AddScoped<CanonicalLinkCrawler>();
        builder.Services.AddScoped<IUnifiedApplicationRepository, UnifiedApplicationRepository>();
    }

    /// <summary>
    /// Code that asks IHttpClientFactory for a client must use exactly these two name strings,
    /// because the handler settings are tied to the names. Both handlers limit connections to TLS
    /// 1.2 or 1.3.
    /// </summary>
    internal static void ConfigureHttpClient(this AiAssistantBuilder builder)
    {
        // Register typed factory
        builder.Services.AddScoped<AiAssistantHttpClientFactory>();

        // Add HttpClientFactory
        builder.AddHttpClientFactory();

        // Configure default client
        builder.Services.AddHttpClient("AiAssistantHttpClient")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13
            });

        // Add client without redirect following or cookies
        builder.Services.AddHttpClient("AiAssistantHttpClientNoAutoRedirect")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false,
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13
            });
    }

    internal static void AddSettings(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<IAiAssistantSettingLoader, AiAssistantSettingLoader>();
        builder.Services.AddScoped<IAiAssistantSettingService, AiAssistantSettingService>();
        builder.Services.AddScoped<IssueScanSettingStore>();
    }

    /// <summary>
    /// AddChat returns the builder so calls can be chained. It also adds options validation at
    /// startup, so a chat configuration that fails ChatOptionsValidator stops the host from
    /// starting.
    /// </summary>
    public static AiAssistantBuilder AddChat(this AiAssistantBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Each AddScoped<IChatTool, ...> adds another entry to the collection. A second full run
        // would therefore make every tool appear twice when all IChatTool services are resolved.
        // The marker check turns repeat calls into a no-op.
        if (builder.Services.Any(service => service.ServiceType == typeof(ChatRegistrationMarker)))
            return builder;

        builder.Services.AddSingleton<ChatRegistrationMarker>();
        builder.Services.AddSingleton<IValidateOptions<DorvatixOptions>, ChatOptionsValidator>();
        builder.Services.AddOptions<DorvatixOptions>().ValidateOnStart();

        builder.Services.AddScoped<IChatService, ChatService>();
        builder.Services.AddScoped<ChatToolExecutionContextDataFactory>();
        // The store is built from the Chat section of the DorvatixOptions singleton, which only
        // AddOptions registers. Being a singleton, the store's conversations live for the whole
        // application, not for one request.
        builder.Services.AddSingleton<InMemoryConversationStore>(serviceProvider =>
            new InMemoryConversationStore(serviceProvider.GetRequiredService<DorvatixOptions>().Chat));
        // IConversationStore is scoped but hands back the single InMemoryConversationStore, so
        // every scope reads and writes the same conversations.
        builder.Services.AddScoped<IConversationStore>(serviceProvider =>
            serviceProvider.GetRequiredService<InMemoryConversationStore>());
        builder.Services.AddScoped<ChatContentAccess>();
        builder.Services.AddScoped<IChatSiteInfoProvider, ChatSiteInfoProvider>();
        // Tools are resolved as an IEnumerable<IChatTool>, in registration order. A tool is added
        // simply by registering one more IChatTool line.
        builder.Services.AddScoped<IChatTool, GscChatTool>();
        builder.Services.AddScoped<IChatTool, GscCapacityChatTool>();
        builder.Services.AddScoped<GscChatQueryService>();
        builder.Services.AddScoped<GscCapacityService>();
        builder.Services.AddScoped<IChatTool, PageIdentityChatTool>();
        builder.Services.AddScoped<PageIdentityChatService>();
        // IPageIdentityResolver is forwarded to the PageIdentityChatService of the current scope.
        // The tool and any resolver consumer in one scope therefore share a single instance rather
        // than getting two.
        builder.Services.AddScoped<IPageIdentityResolver>(sp => sp.GetRequiredService<PageIdentityChatService>());
        builder.Services.AddScoped<IChatTool, PageGa4AudienceOverviewChatTool>();
        builder.Services.AddScoped<IChatTool, PageGa4AudienceBreakdownChatTool>();
        builder.Services.AddScoped<IChatTool, PageGa4ContentOverviewChatTool>();
        builder.Services.AddScoped<IChatTool, PageGa4EventsChatTool>();
        builder.Services.AddScoped<IChatTool, PageGa4LinksChatTool>();
        builder.Services.AddScoped<IChatTool, PageGa4DownloadsChatTool>();
        builder.Services.AddScoped<PageGa4InsightsChatService>();
        builder.Services.AddScoped<IChatTool, SiteGa4OverviewChatTool>();
        builder.Services.AddScoped<SiteGa4InsightsChatService>();
        builder.Services.AddScoped<IChatTool, PageMetadataChatTool>();
        builder.Services.AddScoped<PageMetadataChatService>();
        builder.Services.AddScoped<IChatTool, PageContentChatTool>();
        builder.Services.AddScoped<IPageContentFetcher, PageContentFetcher>();
        builder.Services.AddScoped<PageContentChatService>();
        builder.Services.AddScoped<IChatTool, PageContentIssuesChatTool>();
        builder.Services.AddScoped<PageContentIssueReportService>();
        builder.Services.AddScoped<IChatTool, GetContentIssueSummaryChatTool>();
        builder.Services.AddScoped<ContentIssueSummaryService>();
        builder.Services.AddScoped<IChatTool, ListContentIssuePagesChatTool>();
        builder.Services.AddScoped<ListContentIssuePagesService>();
        builder.Services.AddScoped<AssessmentChatService>();
        builder.Services.AddScoped<IChatTool, GetPageAssessmentChatTool>();
        builder.Services.AddScoped<IChatTool, GetSiteAssessmentSummaryChatTool>();
        builder.Services.AddScoped<IChatTool, GetAssessmentAffectedPagesChatTool>();
        builder.Services.AddScoped<IChatTool, ListAssessmentPagesChatTool>();
        builder.Services.AddScoped<IChatToolExecutor, ChatToolExecutor>();
        // As a singleton, the same queue instance is seen by every request scope and by the hosted
        // services registered below, which live as long as the host.
        builder.Services.AddSingleton<ChatExecutionQueue>();
        builder.Services.AddScoped<ChatMessageProcessor>();
        // Hosted services are started and stopped with the host. Each is registered as a single
        // instance for the application's lifetime.
        builder.Services.AddHostedService<ChatBackgroundService>();
        builder.Services.AddHostedService<ChatCleanupWorker>();

        return builder;
    }

    /// <summary>
    /// Extends IServiceCollection rather than the builder, so connectors can be added from any
    /// service setup code. Each call adds one more IAiServiceConnector, and earlier ones are kept.
    /// </summary>
    public static IServiceCollection AddServiceConnector<TServiceConnector>(this IServiceCollection services)
        where TServiceConnector : class, IAiServiceConnector
    {
        services.AddScoped<IAiServiceConnector, TServiceConnector>();
        return services;
    }

    /// <summary>
    /// Registers the three built-in connectors as IAiServiceConnector entries, next to the resolver
    /// and the two OpenAI service classes. Connectors a host adds with AddServiceConnector join the
    /// same collection.
    /// </summary>
    internal static void AddServiceConnectors(this AiAssistantBuilder builder)
    {
        builder.Services.AddScoped<IAiServiceConnectorResolver, AiServiceConnectorResolver>();
        // This resolver is a singleton while the connector resolver beside it is scoped, so one
        // instance serves every request.
        builder.Services.AddSingleton<IChatInputTokenEstimatorResolver, ChatInputTokenEstimatorResolver>();
        builder.Services.AddScoped<OpenAiService>();
        builder.Services.AddScoped<AzureOpenAiService>();
        builder.Services.AddServiceConnector<DorvatixAiServiceConnector>();
        builder.Services.AddServiceConnector<DorvatixOpenAiServiceConnector>();
        builder.Services.AddServiceConnector<DorvatixAzureOpenAiServiceConnector>();
    }

    internal static void AddModule(this AiAssistantBuilder builder)
    {
        // The delegate runs when ProtectedModuleOptions is built, not at this call.
        builder.Services.Configure<ProtectedModuleOptions>(pm =>
        {
            // The case-insensitive name check means the module is listed only once, even if this
            // Configure is registered twice or another setup already added an entry with the same
            // name.
            if (!pm.Items.Any(i => i.Name.Equals("Dorvatix.CMS.AiAssistant", StringComparison.OrdinalIgnoreCase)))
            {
                pm.Items.Add(new ModuleDetails
                {
                    Name = "Dorvatix.CMS.AiAssistant",
                    ResourcePath = "{rootpath}{modulename}"
                });
            }
        });
    }

    /// <summary>
    /// The lambda reads the options captured at AddOptions time, so later changes to AccessRoles or
    /// AdminAccessRoles have no effect on these policies.
    /// </summary>
    internal static void AddAuthorization(this AiAssistantBuilder builder, DorvatixOptions dorvatixOptions)
    {
        builder.Services.AddAuthorization(options =>
        {
            // The split drops blanks and trims spaces. For example, "WebAdmins, ,Editors " becomes
            // ["WebAdmins", "Editors"].
            var accessRoles = dorvatixOptions.AiAssistantOptions.AccessRoles.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var adminAccessRoles = dorvatixOptions.AiAssistantOptions.AdminAccessRoles.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // RequireRole passes when the user is in any one of the listed roles. The admin policy
            // uses its own list and does not include the access roles.
            options.AddPolicy("Dorvatix.CMS.AiAssistant", p => { p.RequireRole(accessRoles); });
            options.AddPolicy("Dorvatix.CMS.AiAssistant.Admin", p => { p.RequireRole(adminAccessRoles); });
        });
    }

    internal static void AddCaching(this AiAssistantBuilder builder)
    {
        // The cache is a singleton, so cached entries are shared by all requests.
        builder.Services.AddSingleton<IAiAssistantMemoryCache, AiAssistantMemoryCache>();
    }

    internal static void AddLicensing(this AiAssistantBuilder builder)
    {
        // The license service is created here and registered as a ready-made instance, so every
        // consumer gets this same object.
        var licensingService = new LicenseService();
        builder.Services.AddSingleton(licensingService);
    }

    /// <summary>
    /// Adds another IAiPrompt while keeping the existing ones. Consumers that resolve all prompts
    /// see one entry per call.
    /// </summary>
    public static AiAssistantBuilder AddPrompt<TAiPrompt>(this AiAssistantBuilder builder) where TAiPrompt : class, IAiPrompt
    {
        builder.Services.AddScoped<IAiPrompt, TAiPrompt>();
        return builder;
    }

    /// <summary>
    /// Delegates to ReplaceService with the IAiPrompt interface, the implementation to swap out and
    /// its replacement.
    /// </summary>
    public static AiAssistantBuilder ReplacePrompt<TToReplace, TNew>(this AiAssistantBuilder builder) where TToReplace : class, IAiPrompt where TNew : class, IAiPrompt
    {
        builder.Services.ReplaceService<IAiPrompt, TToReplace, TNew>();
        return builder;
    }

    /// <summary>
    /// Like AddPrompt, each call adds one more IAiTone without removing any.
    /// </summary>
    public static AiAssistantBuilder AddTone<TTone>(this AiAssistantBuilder builder) where TTone : class, IAiTone
    {
        builder.Services.AddScoped<IAiTone, TTone>();
        return builder;
    }

    public static AiAssistantBuilder ReplaceTone<TToReplace, TNew>(this AiAssistantBuilder builder) where TToReplace : class, IAiTone where TNew : class, IAiTone
    {
        builder.Services.ReplaceService<IAiTone, TToReplace, TNew>();
        return builder;
    }

    /// <summary>
    /// Each call adds one more IAiFormat, and existing formats stay registered.
    /// </summary>
    public static AiAssistantBuilder AddFormat<TFormat>(this AiAssistantBuilder builder) where TFormat : class, IAiFormat
    {
        builder.Services.AddScoped<IAiFormat, TFormat>();
        return builder;
    }

    public static AiAssistantBuilder ReplaceFormat<TToReplace, TNew>(this AiAssistantBuilder builder) where TToReplace : class, IAiFormat where TNew : class, IAiFormat
    {
        builder.Services.ReplaceService<IAiFormat, TToReplace, TNew>();
        return builder;
    }

    /// <summary>
    /// Each call adds one more IAiLength, and existing lengths stay registered.
    /// </summary>
    public static AiAssistantBuilder AddLength<TLength>(this AiAssistantBuilder builder) where TLength : class, IAiLength
    {
        builder.Services.AddScoped<IAiLength, TLength>();
        return builder;
    }

    public static AiAssistantBuilder ReplaceLength<TToReplace, TNew>(this AiAssistantBuilder builder) where TToReplace : class, IAiLength where TNew : class, IAiLength
    {
        builder.Services.ReplaceService<IAiLength, TToReplace, TNew>();
        return builder;
    }

    /// <summary>
    /// Handlers accumulate, and every registered IPromptGenerationEventHandler is resolved as part
    /// of the collection.
    /// </summary>
    public static AiAssistantBuilder AddPromptGenerationEventHandler<TEventHandler>(this AiAssistantBuilder builder) where TEventHandler : class, IPromptGenerationEventHandler
    {
        builder.Services.AddScoped<IPromptGenerationEventHandler, TEventHandler>();
        return builder;
    }

    /// <summary>
    /// RemoveAll before adding leaves exactly one IPromptRenderer registration, so the last call
    /// decides which renderer is used.
    /// </summary>
    public static AiAssistantBuilder UsePromptRenderer<TPromptRenderer>(this AiAssistantBuilder builder) where TPromptRenderer : class, IPromptRenderer
    {
        builder.Services.RemoveAll<IPromptRenderer>();
        builder.Services.AddScoped<IPromptRenderer, TPromptRenderer>();
        return builder;
    }

    /// <summary>
    /// Being private, only this class can register the marker, so AddChat's duplicate check reacts
    /// only to its own earlier run.
    /// </summary>
    private sealed class ChatRegistrationMarker;
}

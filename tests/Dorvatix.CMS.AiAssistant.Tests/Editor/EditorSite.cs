/*
 * Builds the site that the editor tests run against. It has two content types declared with the
 * add-on's attributes and a JSON content file with English and Swedish versions. Start wires a web
 * host around them and returns a scoped service provider. Tests pass options, extra service
 * registrations or add-on hooks through Start. Each call builds a separate host that reads its own
 * copy of the content file.
 */
using System.Security.Claims;
using Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Faqs;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.TypeScanner;
using EPiServer.Security;
using EPiServer.Shell.ObjectEditing;
using EPiServer.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.Tests.Editor;

[ContentType(GUID = "4a6f0c1e-5b8e-4d2b-9a51-3f0d6c2e7a10")]
public class EditorArticlePage : PageData
{
    [CultureSpecific]
    public virtual string Heading { get; set; }

    [CultureSpecific]
    public virtual XhtmlString MainBody { get; set; }

    public virtual ContentArea Teasers { get; set; }

    public virtual EditorTeaserBlock Summary { get; set; }

    /// <summary>
    /// The meta title is generated from Heading or MainBody, whichever comes first with text.
    /// </summary>
    [UIHint("ai-textarea")]
    [AiMetaTitleGenerator(PropertyCombinationType.Or, nameof(Heading), nameof(MainBody))]
    public virtual string MetaTitle { get; set; }

    /// <summary>
    /// The FAQ list is generated from MainBody and edited through FaqListEditorDescriptor; the FAQ
    /// gadget reports MainBody as its source.
    /// </summary>
    [AiFaqsGenerator(nameof(MainBody))]
    [EditorDescriptor(EditorDescriptorType = typeof(FaqListEditorDescriptor))]
    public virtual IList<Faq> Faqs { get; set; }
}

[ContentType(GUID = "8d2b7f44-1c3a-4e6b-b0d7-92a5e1f3c468")]
public class EditorTeaserBlock : BlockData
{
    public virtual string Text { get; set; }

    /// <summary>
    /// Left out of prompt text both when the block sits in a content area and when it is a local
    /// block property.
    /// </summary>
    [AiExcludeFromPrompt]
    public virtual string InternalNote { get; set; }
}

/// <summary>
/// The add-on on the CMS stand-in as a site starts it (AddCmsStandIn, AddCmsUI, AddAiAssistant,
/// UseCmsStandIn), with the page and block types above and content in English and Swedish.
/// Additional contexts are kept in memory (they live in SQL Server otherwise). The calling test
/// runs as a signed-in editor.
/// </summary>
[CollectionDefinition(nameof(EditorSite))]
public class EditorSiteCollection;

internal static class EditorSite
{
    /// <summary>
    /// Id of the article page in the content file; it is also the site's start page.
    /// </summary>
    public const int ArticleId = 5;

    /// <summary>
    /// Block 10 sits under the global assets folder and is referenced from the English Teasers
    /// area. Its Text contains a double space that the prompt text collapses to one. The Swedish
    /// version of page 5 sets only Heading and MainBody, so MetaTitle is empty there.
    /// </summary>
    private const string Content = """
    {
      "languages": [ { "id": "en", "name": "English" }, { "id": "sv", "name": "Svenska" } ],
      "rootPage": 1, "globalAssetsRoot": 3,
      "sites": [ { "id": "0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0", "name": "Editor", "url": "http://127.0.0.1:5080/", "startPage": 5,
                   "hosts": [ { "name": "127.0.0.1:5080", "type": "Primary", "language": "en" } ] } ],
      "content": [
        { "id": 1, "type": "SysRoot", "name": "Root" },
        { "id": 3, "type": "SysContentFolder", "parent": 1, "name": "Global assets" },
        { "id": 10, "type": "EditorTeaserBlock", "parent": 3, "name": "Teaser",
          "properties": { "Text": "Dashboards  gather both", "InternalNote": "Never in a prompt" } },
        { "id": 5, "type": "EditorArticlePage", "parent": 1, "name": "Observability", "language": "en",
          "properties": {
            "Heading": "Observability tools",
            "MainBody": "<p>Metrics show how a system behaves &amp; changes.</p>",
            "Teasers": [ { "contentLink": 10 } ],
            "Summary": { "Text": "Traces follow a request", "InternalNote": "Not for a prompt either" },
            "Faqs": [ { "id": "1b7c9f52-0e4d-4a8b-9c31-6f2e5d8a7b40", "question": "What are metrics?", "answer": "Numbers over time." } ] } },
        { "id": 5, "type": "EditorArticlePage", "name": "Observerbarhet", "language": "sv",
          "properties": { "Heading": "Verktyg för observerbarhet", "MainBody": "<p>Mätvärden visar hur ett system beter sig.</p>" } }
      ]
    }
    """;

    private sealed class SiteTypes : ITypeScannerLookup
    {
        /// <summary>
        /// Only these two types are offered to the type scanner.
        /// </summary>
        public IEnumerable<Type> AllTypes => [typeof(EditorArticlePage), typeof(EditorTeaserBlock)];
    }

    /// <summary>
    /// Returns no contexts for any instruction or language; clearing its cache does nothing.
    /// </summary>
    private sealed class NoAdditionalContexts : IAdditionalContextLoader
    {
        public Task<IEnumerable<AdditionalContextModel>> GetByAiInstructionAsync(string aiInstruction, string language, CancellationToken cancellationToken = default)
            => Task.FromResult(Enumerable.Empty<AdditionalContextModel>());

        public void RemoveCache(Guid? additionalContextId = default)
        {
        }
    }

    public static IServiceProvider Start(Action<DorvatixOptions>? configure = null, Action<IServiceCollection>? services = null,
        Action<AiAssistantBuilder>? hooks = null)
    {
        // The file name contains a new Guid, so each Start call writes and reads its own content
        // file.
        var contentFile = Path.Combine(Path.GetTempPath(), $"editor-site-{Guid.NewGuid():N}.json");
        System.IO.File.WriteAllText(contentFile, Content);

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { EnvironmentName = "Production" });
        builder.Configuration["EPiServer:StandIn:ContentFile"] = contentFile;
        // Any connection attempt gives up after one second and does not retry.
        builder.Configuration["ConnectionStrings:EPiServerDB"] = "Server=127.0.0.1,1433;Database=Editor;TrustServerCertificate=True;Connect Timeout=1;ConnectRetryCount=0";
        builder.Services.AddSingleton<ITypeScannerLookup>(new SiteTypes());
        builder.Services.AddCmsStandIn(builder.Configuration);
        builder.Services.AddCmsUI();
        // The builder that AddAiAssistant returns is handed to hooks before the registrations that
        // follow.
        var aiAssistant = builder.Services.AddAiAssistant(configure);
        hooks?.Invoke(aiAssistant);
        // Registered after AddAiAssistant, so this loader is the one resolved for
        // IAdditionalContextLoader. The services callback runs after it and can override it in
        // turn.
        builder.Services.AddScoped<IAdditionalContextLoader, NoAdditionalContexts>();
        services?.Invoke(builder.Services);

        var app = builder.Build();
        app.UseCmsStandIn();

        // The principal, in the WebEditors role, is set on this scope's IPrincipalAccessor, and
        // this scope's provider, not the root one, is returned.
        var scope = app.Services.CreateScope().ServiceProvider;
        scope.GetRequiredService<IPrincipalAccessor>().Principal = new ClaimsPrincipal(new ClaimsIdentity(
            [new Claim(ClaimTypes.Name, "editor@example.com"), new Claim(ClaimTypes.Role, "WebEditors")], "Test"));
        return scope;
    }
}

using System.Security.Claims;
using Dorvatix.CMS.AiAssistant.Faqs;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Framework.TypeScanner;
using EPiServer.ServiceLocation;
using EPiServer.StandIn;
using EPiServer.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.AiTools;

/// <summary>
/// The add-on as a site joins it: the CMS stand-in and its UI services, then AddAiAssistant. The
/// database is the example's unreachable server on this machine, the request's user an editor, and
/// the site holds one page made here (<see cref="RulePage"/>).
/// </summary>
internal static class AiToolsTestHost
{
    public static readonly Guid SiteId = new("0b6c1f0e-6a53-4f3e-9d0a-3c2b1f7e5a11");

    public static IServiceProvider Create()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:EPiServerDB"] = "Server=127.0.0.1,1433;Database=ExampleCms;User Id=example;Password=example;Connect Timeout=2;Encrypt=False",
            ["Dorvatix:AiAssistantOptions:ApiKey"] = "example-site-key",
            ["Dorvatix:OpenAi:ApiKey"] = "example-site-key",
        }).Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddLogging();
        services.AddSingleton<ITypeScannerLookup>(new TestTypes());
        services.AddCmsStandIn(configuration).AddCmsUI();
        services.AddAiAssistant();
        var provider = services.BuildServiceProvider();
        ServiceLocator.SetServiceProvider(provider);
        // The signed-in editor of the request, as the stand-in's sign-in gives it.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "admin"), new Claim(ClaimTypes.Role, "CmsAdmins")], "Test")),
        };

        var store = provider.GetRequiredService<ContentStore>();
        if (store.Sites.Count == 0)
        {
            store.Languages.Add(new LanguageBranch("en") { ID = 1, Name = "English" });
            var start = store.Save(new RulePage { Name = "Start", MetaTitle = "Welcome" }, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
            store.Sites.Add(new SiteDefinition { Id = SiteId, Name = "Test site", SiteUrl = new Uri("http://127.0.0.1:5080/"), StartPage = start.ToReferenceWithoutVersion() });
        }

        return provider.CreateScope().ServiceProvider;
    }

    private sealed class TestTypes : ITypeScannerLookup
    {
        public IEnumerable<Type> AllTypes { get; } = AppAssemblies.Types.Append(typeof(RulePage)).Distinct().ToList();
    }
}

/// <summary>A page type with the add-on's generator attributes, as a site declares one.</summary>
[ContentType(DisplayName = "Rule page", GUID = "5d0f7c3a-1e2b-4c9d-8a7f-6b5e4d3c2b1a")]
public class RulePage : PageData
{
    [AiMetaTitleGenerator(nameof(MainBody))]
    public virtual string MetaTitle { get; set; }

    [AiMetaDescriptionGenerator(nameof(MainBody))]
    public virtual string MetaDescription { get; set; }

    public virtual XhtmlString MainBody { get; set; }

    [AiFaqsGenerator(nameof(MainBody))]
    public virtual IList<Faq> Faqs { get; set; }
}

using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Cookies;
using EPiServer.Cms.Shell;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Web.Mvc;
using EPiServer.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dorvatix.CMS.AiAssistant.Tests.Start;

public class StartTests
{
    /// <summary>
    /// Registers the way example/Program.cs does (CMS stand-in, AddAiAssistant, controllers) with
    /// ValidateOnBuild, so every registration must be constructible, then creates every controller
    /// of the add-on the way MVC does for a request.
    /// </summary>
    [Fact]
    public void The_host_starts_and_every_controller_of_the_add_on_can_be_created()
    {
        var builder = WebApplication.CreateBuilder();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:EPiServerDB"] = "Server=127.0.0.1,1433;Database=ExampleCms;User Id=example;Password=example;TrustServerCertificate=True",
            ["Dorvatix:AiAssistantOptions:ApiBaseUrl"] = "http://127.0.0.1:5090/",
            ["Dorvatix:AiAssistantOptions:IntegrationApiBaseUrl"] = "http://127.0.0.1:5090/",
            ["Dorvatix:AiAssistantOptions:AnalyzerApiBasePath"] = "http://127.0.0.1:5090/",
            ["Dorvatix:OpenAi:ApiBaseUrl"] = "http://127.0.0.1:5090/",
        });
        builder.Host.UseDefaultServiceProvider(options =>
        {
            options.ValidateOnBuild = true;
            options.ValidateScopes = true;
        });
        builder.Services.AddCmsStandIn(builder.Configuration);
        builder.Services.AddCmsUI();
        builder.Services.AddControllersWithViews().AddApplicationPart(typeof(AiApiControllerBase).Assembly);
        builder.Services.AddAiAssistant();

        var app = builder.Build();
        ServiceLocator.SetServiceProvider(app.Services);

        var feature = new ControllerFeature();
        app.Services.GetRequiredService<ApplicationPartManager>().PopulateFeature(feature);
        var controllers = feature.Controllers.Where(c => c.Assembly == typeof(AiApiControllerBase).Assembly).ToList();
        Assert.NotEmpty(controllers);

        using var scope = app.Services.CreateScope();
        var failures = new List<string>();
        foreach (var controller in controllers)
        {
            try
            {
                ActivatorUtilities.CreateInstance(scope.ServiceProvider, controller.AsType());
            }
            catch (Exception ex)
            {
                failures.Add($"{controller.FullName}: {ex.GetBaseException().Message}");
            }
        }

        Assert.Empty(failures);
    }

    /// <summary>
    /// The CMS makes an assets panel of every [Component] class it scans, so the AI panel is
    /// declared by one class only (AiAssistantComponent, which hides it when the add-on is off).
    /// </summary>
    [Fact]
    public void The_ai_panel_is_declared_by_one_component_class()
    {
        var components = typeof(AiApiControllerBase).Assembly.GetTypes()
            .Where(t => t.IsDefined(typeof(EPiServer.Shell.ViewComposition.ComponentAttribute), false));

        Assert.Equal(["AiAssistantComponent"], components.Select(t => t.Name));
    }

    /// <summary>
    /// Starts the host as example/Program.cs does (signed in as the stand-in's admin) and opens the
    /// "AI Assistant" menu item's URL: the add-on's page, its view compiled into the add-on, with the
    /// element the client app starts on, and the language cookie.
    /// </summary>
    [Fact]
    public async Task The_menu_item_opens_the_add_on_page_and_sets_the_language_cookie()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Configuration["ConnectionStrings:EPiServerDB"] = "Server=127.0.0.1,1433;Database=ExampleCms;TrustServerCertificate=True;Connect Timeout=1;ConnectRetryCount=0";
        builder.Configuration["Dorvatix:AiAssistantOptions:ApiBaseUrl"] = "http://127.0.0.1:5090/";
        builder.Services.AddCmsStandIn(builder.Configuration);
        builder.Services.AddCmsUI();
        builder.Services.AddControllersWithViews().AddApplicationPart(typeof(AiApiControllerBase).Assembly);
        builder.Services.AddAiAssistant();
        await using var app = builder.Build();
        app.UseCmsStandIn();
        app.MapControllers();
        app.MapCmsShell();
        await app.StartAsync();

        using var client = new HttpClient { BaseAddress = new Uri(app.Urls.Single()) };
        var menu = await client.GetFromJsonAsync<JsonElement>("/EPiServer/Shell/Menu");
        var url = menu.EnumerateArray().Single(x => x.GetProperty("text").GetString() == "AI Assistant").GetProperty("url").GetString();
        var response = await client.GetAsync(url);

        Assert.Equal("/EPiServer/Dorvatix.CMS.AiAssistant/Default", url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var page = await response.Content.ReadAsStringAsync();
        Assert.Contains("<title>AI Assistant</title>", page);
        Assert.Contains("<div id=\"dorvatix-cms-aiassistant\"></div>", page);
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith($"{CookiesService.LanguageCookieName}=en;"));
        await app.StopAsync();
    }
}

/*
 * Starts a web host with the same registrations a site uses and fails if any controller in the
 * add-on's assembly cannot be created from the container. MVC's ApplicationPartManager lists the
 * controllers, the list is narrowed to the add-on assembly, and each controller is created inside
 * one scope with ActivatorUtilities.
 */
using Dorvatix.CMS.AiAssistant.Controllers;
using EPiServer.Cms.Shell;
using EPiServer.ServiceLocation;
using EPiServer.StandIn;
using Microsoft.AspNetCore.Builder;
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
            // ValidateScopes makes resolving a scoped service from the root provider throw, which
            // is why the controllers are created from a scope below.
            options.ValidateScopes = true;
        });
        builder.Services.AddCmsStandIn(builder.Configuration);
        builder.Services.AddCmsUI();
        // Adding the add-on assembly as an application part lets MVC find its controllers.
        builder.Services.AddControllersWithViews().AddApplicationPart(typeof(AiApiControllerBase).Assembly);
        builder.Services.AddAiAssistant();

        // With ValidateOnBuild, Build throws if any registration cannot be constructed, before any
        // controller is tried.
        var app = builder.Build();
        // Set before any controller is created, so constructors that go through ServiceLocator
        // find this container.
        ServiceLocator.SetServiceProvider(app.Services);

        var feature = new ControllerFeature();
        app.Services.GetRequiredService<ApplicationPartManager>().PopulateFeature(feature);
        // Only the add-on's controllers are checked; controllers from other application parts are
        // left out.
        var controllers = feature.Controllers.Where(c => c.Assembly == typeof(AiApiControllerBase).Assembly).ToList();
        // An empty list would let the loop below pass without checking anything.
        Assert.NotEmpty(controllers);

        using var scope = app.Services.CreateScope();
        var failures = new List<string>();
        foreach (var controller in controllers)
        {
            try
            {
                // Constructor parameters are resolved from the scope, as MVC does for each
                // request.
                ActivatorUtilities.CreateInstance(scope.ServiceProvider, controller.AsType());
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps nested exceptions so the message names the innermost
                // cause. Failures are collected rather than thrown, so one run reports every
                // broken controller.
                failures.Add($"{controller.FullName}: {ex.GetBaseException().Message}");
            }
        }

        Assert.Empty(failures);
    }
}

// The example host: a small site on the CMS stand-in (stubs/EPiServer) that runs the add-on.
using Dorvatix.CMS.AiAssistant;
using EPiServer.Cms.Shell;
using EPiServer.Scheduler;
using EPiServer.Shell.Web.Mvc;
using EPiServer.StandIn;
using EPiServer.Web;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:5080");
// Every registration must be constructible: the container checks them all when it is built.
builder.Host.UseDefaultServiceProvider(options =>
{
    options.ValidateOnBuild = true;
    options.ValidateScopes = true;
});

builder.Services.AddCmsStandIn(builder.Configuration);
builder.Services.AddCmsUI();
builder.Services.AddControllersWithViews();
builder.Services.AddAiAssistant();

var app = builder.Build();

// Loads the content file, signs requests in (the user in EPiServer:StandIn) and runs the
// initialization modules.
app.UseCmsStandIn();
app.MapControllers();
app.MapCmsShell();
app.MapScheduledJobs();
// The site's pages and media at their URLs (e.g. /en/, /sv/om-oss/, /globalassets/harbour.png).
app.MapContent();

app.Run();

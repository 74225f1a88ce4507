// Stand-in for the remote services the add-on calls; see README.md ("Stand-ins").
// Each service's endpoints live in their own file as a Map... extension on WebApplication.
var builder = WebApplication.CreateBuilder(args);
// On this machine only: http://127.0.0.1:5090 unless --urls says otherwise.
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5090");
}
var app = builder.Build();

app.MapGet("/", () => "Dorvatix stand-in services");
app.MapIntegrationApi();
app.MapAiServices();
app.MapProductUpdates();
app.MapAnalyzer();
app.MapChat();
app.MapGoogleAds();

app.Run();

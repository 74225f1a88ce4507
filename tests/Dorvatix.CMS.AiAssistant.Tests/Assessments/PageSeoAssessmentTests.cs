using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Assessors;
using EPiServer.Cms.Shell;
using EPiServer.ServiceLocation;
using EPiServer.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Assessments;

/// <summary>
/// The page SEO assessment as the editor API runs it: the assessor and every rule and checker the
/// add-on registers, on preview HTML made here.
/// </summary>
public class PageSeoAssessmentTests
{
    /// <summary>
    /// A request scope of the services as example/Program.cs registers them.
    /// </summary>
    internal static IServiceProvider Services()
    {
        // WebApplication.CreateBuilder supplies the hosting services and configuration a site has,
        // which the in-memory settings below are added to.
        var builder = WebApplication.CreateBuilder();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:EPiServerDB"] = "Server=127.0.0.1,1433;Database=ExampleCms;User Id=example;Password=example;TrustServerCertificate=True",
            ["Dorvatix:AiAssistantOptions:AnalyzerApiBasePath"] = "http://127.0.0.1:5090/",
        });
        builder.Services.AddCmsStandIn(builder.Configuration);
        builder.Services.AddCmsUI();
        builder.Services.AddAiAssistant();
        var app = builder.Build();
        // The global ServiceLocator is pointed at this app's provider; each call replaces it, so
        // the most recently built host wins.
        ServiceLocator.SetServiceProvider(app.Services);
        // Each call returns a new scope of a new app, so tests share no scoped state; the scope is
        // never disposed.
        return app.Services.CreateScope().ServiceProvider;
    }

    /// <summary>
    /// A fresh host per assessor, so each test builds its own app.
    /// </summary>
    private static IGeneralPageSeoAssessor CreateAssessor() => Services().GetRequiredService<IGeneralPageSeoAssessor>();

    private static async Task<List<AssessmentResult>> AssessAsync(string head, string body)
    {
        // preview is true, which per the noindex rule test means no noindex result; the results
        // are flattened from categories to groups to single results.
        var (_, results) = await CreateAssessor().AssessInParallelAsync(PageRuleTests.Context(body, preview: true, head: head), CancellationToken.None);
        return results.Values.SelectMany(x => x.Values).SelectMany(x => x).ToList();
    }

    [Fact]
    public async Task Page_assessment_scores_the_page_from_its_html()
    {
        var assessor = CreateAssessor();
        // Two title tags, no meta description and an image without alt, next to one valid h1.
        var context = PageRuleTests.Context(
            "<main><h1>Opening hours</h1><p>We are open every day. Visit us soon.</p><img src=\"/globalassets/shop.jpg\"></main>",
            preview: true, head: "<title>Shop</title><title>Shop again</title>");

        var (score, results) = await assessor.AssessInParallelAsync(context, CancellationToken.None);

        var all = results.Values.SelectMany(x => x.Values).SelectMany(x => x).ToList();
        Assert.Contains(all, x => x.Message == "h1.valid");
        Assert.Contains(all, x => x.Message == "title.existence.multipleExist" && x.Severity == AssessmentSeverity.Warning);
        Assert.Contains(all, x => x.Message == "metaDescription.existence.missing" && x.Severity == AssessmentSeverity.Error);
        Assert.Contains(all, x => x.Message == "altText.missingOrEmpty" && x.Severity == AssessmentSeverity.Error);
        // For preview HTML, neither the noindex rule nor the canonical link rule is expected to
        // report anything.
        Assert.DoesNotContain(all, x => x.Message.StartsWith("noindex") || x.Message.StartsWith("canonicalLink"));
        Assert.InRange(score, 1, 99);
    }

    /// <summary>
    /// The same bands as the issue analyzers: 50 to 60 passes, 30 to 49 and 61 to 80 warn, shorter
    /// or longer is an error.
    /// </summary>
    [Theory]
    [InlineData(20, AssessmentSeverity.Error, "title.length.tooShort")]
    [InlineData(40, AssessmentSeverity.Warning, "title.length.short")]
    [InlineData(55, AssessmentSeverity.Pass, "title.valid")]
    [InlineData(70, AssessmentSeverity.Warning, "title.length.long")]
    [InlineData(90, AssessmentSeverity.Error, "title.length.tooLong")]
    public async Task Title_length_is_graded_by_the_configured_bands(int length, AssessmentSeverity severity, string message)
    {
        // The body carries an h1 so the page is otherwise sound; only the title result is
        // asserted.
        var results = await AssessAsync($"<title>{new string('t', length)}</title>", "<h1>x</h1>");

        Assert.Contains(results, x => x.Severity == severity && x.Message == message);
    }
}

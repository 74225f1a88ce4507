/*
 * Tests run the add-on's AI Tools controllers, services and jobs against a service provider from
 * AiToolsTestHost.Create. Jobs that need only the CMS must answer, jobs on the add-on's tables
 * must end in SqlException, and licensed jobs must end in LicenseException carrying
 * LicenseService.RefusalMessage. Controller<T> and Ok build a controller for a test user and
 * unwrap its 200 result. Recorder<T> captures repository calls so IssueSynchronizer's writes can
 * be checked without a database. Handler replaces the HTTP transport for the release-notes test.
 */
using System.Net;
using System.Reflection;
using System.Security.Claims;
using Dorvatix.CMS.AiAssistant.AiTools;
using Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Configurations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypeProperties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentTypes;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Dashboard;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Instructions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;
using Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Languages;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ProductUpdates;
using Dorvatix.CMS.AiAssistant.AiTools.Features.PropertySettings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Rules;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Settings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles;
using Dorvatix.CMS.AiAssistant.AiTools.Features.TextGenerators;
using Dorvatix.CMS.AiAssistant.AiTools.Features.UserProfiles;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.Licensing;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.AiTools;

/// <summary>
/// The AI Tools jobs as the add-on joins them (AddAiAssistant on the CMS stand-in): the ones that
/// need only the CMS answer from it, the ones on the add-on's tables reach the (unreachable)
/// database, and the licensed ones stop at the licence check.
/// </summary>
public class AiToolsJobTests
{
    /// <summary>
    /// ActivatorUtilities fills the constructor from services, and the identity is named "editor"
    /// with one Role claim for each entry in roles. The non-empty authentication type "Test" makes
    /// the identity authenticated. RequestServices is set to the same provider, so code that
    /// resolves services through HttpContext sees the same registrations.
    /// </summary>
    private static T Controller<T>(IServiceProvider services, params string[] roles) where T : ControllerBase
    {
        var controller = ActivatorUtilities.CreateInstance<T>(services);
        var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, "editor"), .. roles.Select(r => new Claim(ClaimTypes.Role, r))], "Test");
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { RequestServices = services, User = new ClaimsPrincipal(identity) } };
        return controller;
    }

    /// <summary>
    /// Assert.IsType needs the exact type, so the test fails unless the action returned an
    /// OkObjectResult whose Value is exactly TBody, not a subclass; the typed body is then
    /// returned.
    /// </summary>
    private static TBody Ok<TBody>(ActionResult<TBody> result)
    {
        var objectResult = Assert.IsType<OkObjectResult>(result.Result);
        return Assert.IsType<TBody>(objectResult.Value);
    }

    [Fact]
    public void Configuration_gives_the_ui_the_meta_length_bands_and_guidelines()
    {
        var response = Ok(Controller<ConfigurationController>(AiToolsTestHost.Create()).Get());

        // Five length bands are expected for the meta title, and the guideline text must begin
        // with the given phrase.
        Assert.Equal(5, response.Data!.MetaTitle.LengthCriteria.Count());
        Assert.StartsWith("The title element is required", response.Data.MetaTitle.LengthGuideline);
        Assert.False(response.Data.HideScanButton);
    }

    [Theory]
    [InlineData("CmsAdmins", "Administrators")]
    [InlineData("CmsEditors", "Editors")]
    public async Task User_profile_role_follows_the_admin_policy(string role, string expected)
    {
        // The role given by the theory becomes the user's only role claim, so CmsAdmins must map
        // to "Administrators" and CmsEditors to "Editors".
        var response = Ok(await Controller<UserProfileController>(AiToolsTestHost.Create(), role).Get());

        Assert.Equal(expected, response.Data!.Role);
    }

    [Fact]
    public void Instruction_names_and_languages_come_from_the_add_on_and_the_cms()
    {
        var services = AiToolsTestHost.Create();

        var instructions = Ok(Controller<AiInstructionController>(services).List());
        // Languages are read from ILanguageService directly rather than through a controller, and
        // .Result blocks until the task finishes.
        var languages = services.GetRequiredService<ILanguageService>().GetAllAsync().Result;

        Assert.Contains(AiInstructions.MetaTitle, instructions.Data!);
        Assert.NotEmpty(languages.Data!);
    }

    [Fact]
    public async Task Site_definitions_content_types_and_properties_come_from_the_cms()
    {
        var services = AiToolsTestHost.Create();

        var sites = Ok(await Controller<SiteDefinitionController>(services).ListAll(new ListAllSiteDefinitionsInput()));
        var types = Ok(Controller<ContentTypeController>(services).List());
        // Exactly one content type named RulePage must exist; its Guid is then used to ask for
        // that type's properties.
        var ruleType = Assert.Single(types.Data!, x => x.Name == nameof(RulePage));
        var properties = Ok(await Controller<ContentTypePropertyController>(services).Get(ruleType.Guid));

        Assert.Equal("Test site", Assert.Single(sites.Data!).SiteName);
        Assert.Contains(properties.Data!.TargetProperties, x => x.Name == nameof(RulePage.MetaTitle));
    }

    [Fact]
    public async Task A_site_added_after_one_editor_listed_the_sites_shows_for_every_editor()
    {
        var services = AiToolsTestHost.Create();
        var store = services.GetRequiredService<EPiServer.StandIn.ContentStore>();
        var http = services.GetRequiredService<IHttpContextAccessor>().HttpContext!;
        // SitesOf replaces the user on the shared HttpContext from the accessor, so each call
        // reaches the site service as a different admin user.
        async Task<string[]> SitesOf(string editor)
        {
            http.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, editor), new Claim(ClaimTypes.Role, "CmsAdmins")], "Test"));
            var response = await services.GetRequiredService<ISiteDefinitionService>().GetAllAsync(new GetSiteDefinitionInput { Category = SiteProfileCategory.Metadata });
            return response.Data!.Select(x => x.SiteName).ToArray();
        }

        // Both editors list the sites before the second one exists; the asserts below then require
        // each of them to see both sites, in store order.
        await SitesOf("first");
        await SitesOf("second");
        // The new site reuses the first site's start page and differs only in id, name and URL.
        store.Sites.Add(new EPiServer.Web.SiteDefinition { Id = Guid.NewGuid(), Name = "Second site", SiteUrl = new Uri("http://127.0.0.2:5080/"), StartPage = store.Sites[0].StartPage });

        Assert.Equal(["Test site", "Second site"], await SitesOf("first"));
        Assert.Equal(["Test site", "Second site"], await SitesOf("second"));
    }

    /// <summary>
    /// Each name selects one arm of the switch below; "IssueScan" is handled by the discard arm,
    /// which also catches any unlisted name.
    /// </summary>
    public static TheoryData<string> DatabaseJobs => ["PropertySettings", "SiteProfiles", "Dashboard", "IssuePages", "AdditionalContexts", "TextGeneratorStatus", "IssueScan"];

    [Theory]
    [MemberData(nameof(DatabaseJobs))]
    public async Task Jobs_on_the_add_ons_tables_go_to_the_database(string job)
    {
        var services = AiToolsTestHost.Create();
        Func<Task> call = job switch
        {
            "PropertySettings" => () => services.GetRequiredService<IPropertySettingService>().ListAsync(),
            "SiteProfiles" => () => services.GetRequiredService<ISiteProfileService>().ListAsync(new ListSiteProfilesInput()),
            "Dashboard" => () => services.GetRequiredService<IDashboardService>().GetDashboardAsync(),
            "IssuePages" => () => services.GetRequiredService<IIssuePageService>().ListAsync(new ListIssuePageInput { Category = SiteProfileCategory.Metadata, Language = "en" }),
            "AdditionalContexts" => () => services.GetRequiredService<IAdditionalContextService>().ListAsync(AiInstructions.MetaTitle),
            "TextGeneratorStatus" => () => services.GetRequiredService<ITextGeneratorService>().GetStatusesAsync(new GetTextGeneratorStatusesInput { Category = SiteProfileCategory.AltText }),
            _ => () => services.GetRequiredService<IIssueScannerService>().ScanSiteAsync(new ScanSiteInput { Category = SiteProfileCategory.Metadata }),
        };

        // xUnit's ThrowsAsync needs exactly SqlException, so a job that fails earlier with another
        // exception, or that succeeds, fails the test.
        await Assert.ThrowsAsync<SqlException>(call);
    }

    /// <summary>
    /// "BulkGenerate" is handled by the discard arm of the switch below.
    /// </summary>
    public static TheoryData<string> LicensedJobs => ["SuggestText", "Faq", "GenerateText", "BulkGenerate"];

    [Theory]
    [MemberData(nameof(LicensedJobs))]
    public async Task Ai_jobs_stop_at_the_licence_check(string job)
    {
        var services = AiToolsTestHost.Create();
        Func<Task> call = job switch
        {
            "SuggestText" => () => services.GetRequiredService<IContentIssueService>().SuggestTextAsync(new SuggestTextInput { Id = Guid.NewGuid() }, default),
            "Faq" => () => services.GetRequiredService<IFaqService>().CreateAsync(new CreateFaqInput { ContentIssueId = Guid.NewGuid() }, default),
            "GenerateText" => () => services.GetRequiredService<ITextGeneratorService>().GenerateTextAsync(new GenerateTextInput { Category = SiteProfileCategory.Metadata }),
            _ => () => services.GetRequiredService<IBulkTextGenerator>().GenerateTextAsync(),
        };

        var exception = await Assert.ThrowsAsync<LicenseException>(call);
        Assert.Equal(LicenseService.RefusalMessage, exception.Message);
    }

    [Fact]
    public async Task Licence_seats_answer_the_licence_servers_refusal()
    {
        // Updating the seats with one email must produce a 400 result whose body carries the
        // licence server's refusal message.
        var result = await Controller<RuleController>(AiToolsTestHost.Create()).UpdateSeats(new UpdateAuthorizedEmailsRequest { AuthorizedEmails = ["editor@example.com"] });

        var response = Assert.IsType<UpdateAuthorizedEmailsResponse>(Assert.IsType<BadRequestObjectResult>(result.Result).Value);
        Assert.Equal(LicenseService.RefusalMessage, response.Message);
    }

    [Fact]
    public async Task Without_the_bring_your_own_ai_feature_only_the_add_ons_own_connector_is_usable()
    {
        var connectors = (await AiToolsTestHost.Create().GetRequiredService<IAiAssistantSettingService>().ListServiceConnectorsAsync()).Data!.ToList();

        // More than one connector is required, so at least one connector besides the add-on's own
        // is checked.
        Assert.True(connectors.Count > 1);
        // For each connector, "disabled and unlicensed" must equal "not
        // DorvatixAiServiceConnector". The add-on's own connector therefore must not be both
        // disabled and unlicensed, and every other connector must be both.
        Assert.All(connectors, x => Assert.Equal(x.Value != typeof(DorvatixAiServiceConnector).FullName, x.IsDisabled && !x.IsLicensed));
    }

    [Fact]
    public async Task Scheduled_scanner_job_reports_each_sites_failure_in_its_log()
    {
        var services = AiToolsTestHost.Create();
        var job = ActivatorUtilities.CreateInstance<IssueScanningScheduledJob>(services);

        // ExecuteAsync returns the run log as a string. Both the start line, which puts the site
        // name in bold tags, and the per-site error line must appear in it.
        var log = await job.ExecuteAsync();

        Assert.Contains("Start scanning <b>Test site</b>", log);
        Assert.Contains("An error occurs while scanning the Test site site", log);
    }

    [Fact]
    public async Task Issue_scan_queue_runs_a_queued_site_and_keeps_its_outcome_for_the_status()
    {
        var services = AiToolsTestHost.Create();
        var scanner = services.GetRequiredService<IssueScanner>();
        var site = (await services.GetRequiredService<ISiteProvider>().GetAllAsync()).Single();

        // Enqueuing the only site for one language and category must return exactly one context,
        // which StartScanningSiteAsync then runs.
        var context = Assert.Single(scanner.EnqueueSiteContext(site, "en", SiteProfileCategory.AltText));
        await scanner.StartScanningSiteAsync();
        var status = services.GetRequiredService<IIssueScannerService>()
            .GetSiteScannerStatuses(new GetSiteScannerStatusesRequest { SiteDefinitionId = site.Id, Category = SiteProfileCategory.AltText });

        // After the run, both the queued context and the status the service reports for that site
        // and category must read Failed, and the scan must no longer be running.
        Assert.Equal(IssueScanRunStatus.Failed, context.ScanSiteStatus.RunStatus);
        Assert.Equal(IssueScanRunStatus.Failed, status.Data!.RunStatus);
        Assert.False(status.Data.IsRunning);
    }

    [Fact]
    public async Task Issue_scan_inserts_new_pages_and_issues_with_the_ids_their_links_point_at()
    {
        // Each recorder is the repository itself plus the list of its calls. The synchronizer
        // takes the issue, page and link repositories in that order.
        var (pages, pageCalls) = Recorder<IIssuePageRepository>.Create();
        var (issues, issueCalls) = Recorder<IContentIssueRepository>.Create();
        var (links, linkCalls) = Recorder<IIssuePageContentIssueRepository>.Create();
        var synchronizer = new IssueSynchronizer(issues, pages, links);
        // The context has language "en", a profile with a fresh id, empty collections and a
        // LogCollector. Below, it is given one page "p", one issue "c" and one link joining them
        // by those keys.
        var context = new IssueScannerContext("en", new SiteProfile { Id = Guid.NewGuid() }, new ScanSiteStatus(), [], [], [], [], []) { Log = new LogCollector() };
        context.TryAddIssuePage("p", new IssuePage { PageKey = "p" });
        context.TryAddContentIssue("c", new ContentIssue { ContentKey = "c" });
        context.TryAddIssuePageContentIssue(("p", "c"), new IssuePageContentIssue { PageKey = "p", ContentKey = "c" });

        // The planner is built from the same context and then passed to WriteBatchAsync.
        await synchronizer.WriteBatchAsync(context, synchronizer.CreatePlanner(context));

        // Rows keep their Ids only when the bulk insert is told to include them.
        var link = Assert.Single((IEnumerable<IssuePageContentIssue>)Assert.Single(linkCalls.Calls)[0]!);
        // In each recorded call, the rows are argument 0 and the include-ids flag is argument 1;
        // only calls with the flag set are kept. Concat lists page calls before issue calls, so
        // the expected order is the page Id and then the issue Id, whichever repository was called
        // first.
        var insertedWithIds = pageCalls.Calls.Concat(issueCalls.Calls).Where(x => (bool)x[1]!).SelectMany(x => (IEnumerable<BaseEntity>)x[0]!);
        Assert.Equal([link.IssuePageId, link.ContentIssueId], insertedWithIds.Select(x => x.Id));
    }

    /// <summary>A repository stand-in that records each call's arguments.</summary>
    public class Recorder<T> : DispatchProxy
    {
        /// <summary>
        /// Each entry is the argument array of one call, in call order.
        /// </summary>
        public List<object?[]> Calls { get; } = [];

        public static (T Repository, Recorder<T> Recorder) Create()
        {
            // DispatchProxy.Create returns a T whose every call goes to Invoke. The same object is
            // also the Recorder, and the cast goes through object so it compiles for any T.
            var proxy = Create<T, Recorder<T>>();
            return (proxy, (Recorder<T>)(object)proxy!);
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Calls.Add(args!);
            // Every call is answered with a completed Task, which suits only methods that return a
            // plain Task.
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task Release_notes_are_read_from_the_integration_api_with_the_installed_version()
    {
        HttpRequestMessage? sent = null;
        var services = new ServiceCollection();
        services.AddSingleton<Microsoft.Extensions.Configuration.IConfiguration>(new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build());
        services.AddAiAssistant(o => { o.AiAssistantOptions.IntegrationApiBaseUrl = "http://127.0.0.1:5090/"; o.AiAssistantOptions.ApiKey = "key"; });
        // The add-on's named HttpClient gets Handler as its transport, so no request leaves the
        // process; sent keeps the most recent request.
        services.AddHttpClient(Infrastructure.AiAssistantHttpClientFactory.AiAssistantHttpClientName)
            .ConfigurePrimaryHttpMessageHandler(() => new Handler(request => sent = request));
        // The service is resolved from a scope, not from the root provider.
        var service = services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IProductUpdateService>();

        var list = await service.ListReleasesAsync(null!, 2);
        var missing = await service.GetReleaseAsync("9.9.9");

        Assert.True(list.IsSuccess);
        Assert.Equal(["2.0.0"], list.Data!.Items.Select(x => x.Version));
        // The GetReleaseAsync request is sent last, so this header check is made on that request.
        Assert.Equal("key", sent!.Headers.GetValues("x-api-key").Single());
        // The 404 answer from Handler must come back as a failed result with status NotFound and
        // the message from the response body.
        Assert.Equal((false, HttpStatusCode.NotFound, "Release 9.9.9 not found."), (missing.IsSuccess, missing.StatusCode, missing.Message));
    }

    private sealed class Handler(Action<HttpRequestMessage> seen) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            seen(request);
            // Only a path ending in "/Releases" with "installedVersion=" in the query gets 200 and
            // the one-item list with version 2.0.0. Every other request gets 404 with the
            // not-found JSON.
            var found = request.RequestUri!.AbsolutePath.EndsWith("/Releases", StringComparison.Ordinal)
                && request.RequestUri.Query.Contains("installedVersion=", StringComparison.Ordinal);
            return Task.FromResult(new HttpResponseMessage(found ? HttpStatusCode.OK : HttpStatusCode.NotFound)
            {
                Content = new StringContent(found
                    ? """{"isSuccess":true,"data":{"hasMore":false,"items":[{"version":"2.0.0"}]}}"""
                    : """{"isSuccess":false,"message":"Release 9.9.9 not found."}"""),
            });
        }
    }
}

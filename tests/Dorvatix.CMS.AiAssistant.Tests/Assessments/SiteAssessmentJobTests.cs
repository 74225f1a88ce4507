/*
 * Runs the AI Tools assessment and keyword import services from the full host that
 * PageSeoAssessmentTests builds. The site scan is checked for its licence refusal, the keyword
 * import example file for parsing into keyword rows, and the import for refusing files it cannot
 * read without leaving a run marked as active.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.Licensing;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Assessments;

/// <summary>
/// The AI Tools assessment jobs, with the services the add-on registers.
/// </summary>
public class SiteAssessmentJobTests
{
    /// <summary>
    /// Each call builds a new app and scope, so no scan or import state carries between tests.
    /// </summary>
    private static IServiceProvider Scope() => PageSeoAssessmentTests.Services();

    [Fact]
    public async Task Site_scan_is_refused_behind_the_licence_check()
    {
        var scanner = Scope().GetRequiredService<IAssessmentScannerService>();

        // With the settings this host supplies, the scan throws LicenseException and no run is
        // left active.
        await Assert.ThrowsAsync<LicenseException>(() => scanner.ScanSiteAsync(new ScanAssessmentSiteRequest { AssessmentTypes = [AssessmentType.Seo] }));
        Assert.False(await scanner.HasActiveRunAsync());
    }

    [Fact]
    public async Task Keyword_import_example_file_is_served_and_reads_as_keyword_rows()
    {
        var services = Scope();
        // The controller is built by hand from the two services it takes, not resolved.
        var controller = new TargetKeywordImportController(services.GetRequiredService<ILocalizationService>(), services.GetRequiredService<ITargetKeywordImportService>());

        var file = Assert.IsType<FileStreamResult>(controller.ExampleFile());
        // The served example stream is handed to the import parser, so the example file must use
        // columns the parser reads.
        var parsed = await services.GetRequiredService<ITargetKeywordImportCsvParser>().ParseAsync(file.FileStream);

        // Three rows and none skipped; the first row's keywords split into two entries, and the
        // second row's priority is Secondary.
        Assert.Equal(3, parsed.Rows.Count);
        Assert.Empty(parsed.SkippedRows);
        Assert.Equal(["content management", "ai assistant"], parsed.Rows[0].Keywords);
        Assert.Equal(KeywordPriority.Secondary, parsed.Rows[1].Priority);
    }

    /// <summary>
    /// A non-CSV name is refused on the extension; a CSV without a Keywords column fails with the
    /// list of required columns.
    /// </summary>
    [Theory]
    [InlineData("keywords.txt", "Url,Keywords\n/en/,seo\n", "Only CSV keyword import files are supported.")]
    [InlineData("keywords.csv", "Url,Priority\n/en/,Primary\n", "Import failed: The import file is missing required columns: Url, Keywords.")]
    public async Task Keyword_import_refuses_files_it_cannot_read(string fileName, string content, string message)
    {
        var service = Scope().GetRequiredService<ITargetKeywordImportService>();

        var response = await service.ImportAsync(new TargetKeywordImportFileInput
        {
            FileName = fileName,
            FileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content))
        });

        Assert.False(response.IsSuccess);
        Assert.Equal(message, response.Message);
        // A refused import leaves the import status not running.
        Assert.False(service.GetStatus().Data.IsRunning);
    }
}

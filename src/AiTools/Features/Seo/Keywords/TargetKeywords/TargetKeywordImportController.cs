/*
 * Exposes the keyword import to the editor UI: status polling, a sample CSV download, starting an
 * import from an uploaded file, and cancelling. Every action except the download hands off to the
 * import service and wraps its response with ToActionResult. The controller holds no import state
 * of its own, so status and cancel act on whatever the service tracks.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using static Dorvatix.CMS.AiAssistant.Infrastructure.Localization.LocalizationResources.AuditPageTargetKeyword;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

public class TargetKeywordImportController : AiToolsApiControllerBase
{
    private ILocalizationService _localizationService;
    private ITargetKeywordImportService _service;

    /// <summary>
    /// Manifest resource name of the sample CSV. It must match the embedded resource's name
    /// exactly, or ExampleFile returns 404.
    /// </summary>
    private const string ExampleCsvFileResourceName = "Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords.ImportTargetKeywordExample.csv";
    private const string CsvExampleFileDownloadName = "ImportTargetKeywordExample.csv";
    private const string CsvContentType = "text/csv";

    public TargetKeywordImportController(ILocalizationService localizationService, ITargetKeywordImportService service)
    {
        _localizationService = localizationService;
        _service = service;
    }

    [HttpGet]
    [ValidateInput]
    [HandleException]
    public ActionResult<GetTargetKeywordImportStatusResponse> Status()
    {
        return _service.GetStatus().ToActionResult(this);
    }

    [HttpGet]
    [ValidateInput]
    [HandleException]
    public ActionResult ExampleFile()
    {
        var stream = typeof(TargetKeywordImportController).Assembly.GetManifestResourceStream(ExampleCsvFileResourceName);

        if (stream == null)
        {
            return NotFound();
        }

        // The returned file result takes ownership of the stream and disposes it after writing the
        // response.
        return File(stream, CsvContentType, CsvExampleFileDownloadName);
    }

    [HttpPost]
    [HandleException]
    public async Task<ActionResult<StartTargetKeywordImportResponse>> Start(IFormFile? file, [FromForm] StartTargetKeywordImportInput input)
    {
        // A missing upload gets a failed response with a localized message. It goes through
        // ToActionResult like every other result, so the client always sees the same response
        // shape.
        if (file == null)
        {
            return new StartTargetKeywordImportResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => Import.FileIsRequired)
            }.ToActionResult(this);
        }

        // The upload stream is disposed when Start returns. ImportAsync must therefore have read
        // what it needs from the stream before its task completes.
        await using Stream stream = file.OpenReadStream();
        StartTargetKeywordImportResponse result = await _service.ImportAsync(new TargetKeywordImportFileInput
        {
            FileStream = stream,
            FileName = file.FileName,
            RemoveExistingKeywordsForPagesInFile = input.RemoveExistingKeywordsForPagesInFile
        });

        return result.ToActionResult(this);
    }

    [HttpPost]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<CancelTargetKeywordImportResponse>> Cancel()
    {
        return (await _service.CancelAsync()).ToActionResult(this);
    }
}

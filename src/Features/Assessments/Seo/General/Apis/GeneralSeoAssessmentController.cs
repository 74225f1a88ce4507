/*
 * Serves the POST endpoint that scores a content item's page SEO. The controller hands the body
 * and current HTTP request to GeneralSeoAssessmentService. The service checks that the content
 * link parses and names a supported content type, fetches the preview HTML, builds a
 * GeneralPageSeoAssessmentContext and runs the assessor. Per-category results are flattened into
 * lists keyed by category key and returned with the total score and the page's SEO data. Every
 * failure, expected or thrown, becomes an unsuccessful response with a localized message rather
 * than an exception.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Assessors;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.CMS.AiAssistant.Pages;
using System.ComponentModel.DataAnnotations;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class AssessGeneralSeoRequest
{
    /// <summary>
    /// Both fields are enforced by the attribute and by the required modifier; the null!
    /// initialisers only satisfy nullability checks.
    /// </summary>
    [Required]
    public required string ContentLink { get; init; } = null!;

    [Required]
    public required string Language { get; init; } = null!;
}

public class AssessGeneralSeoModel
{
    /// <summary>
    /// The JSON shows only this int, made from TotalScore by ConvertToInt. TotalScore is internal,
    /// and System.Text.Json skips non-public properties by default.
    /// </summary>
    public int TotalScoreGained
    {
        get => TotalScore.ConvertToInt();
    }

    internal double TotalScore { get; init; }

    public PageSeoData SeoData { get; init; } = new();

    public Dictionary<string, List<AssessmentResult>> Results { get; init; } = [];
}

public class AssessGeneralSeoResponse : ResultDataResponse<AssessGeneralSeoModel>
{

}

public class GeneralSeoAssessmentService
{
    private readonly IGeneralPageSeoAssessor pageSeoAssessor;
    private readonly IPageSeoDataRetriever seoDataRetriever;
    private readonly OptimizelyUrlHelper urlHelper;
    private readonly ILocalizationService localizationService;
    private readonly PageHtmlRetriever pageHtmlRetriever;
    private readonly IContentLoader contentLoader;
    private ILogger _logger = null!;

    /// <summary>
    /// The logger is created on first use and cached in _logger.
    /// </summary>
    protected ILogger Logger => _logger ??= LogManager.GetLogger(typeof(GeneralSeoAssessmentService));

    public GeneralSeoAssessmentService(IGeneralPageSeoAssessor pageSeoAssessor,
        IPageSeoDataRetriever seoDataRetriever,
        OptimizelyUrlHelper urlHelper,
        ILocalizationService localizationService,
        PageHtmlRetriever pageHtmlRetriever,
        IContentLoader contentLoader)
    {
        this.pageSeoAssessor = pageSeoAssessor;
        this.seoDataRetriever = seoDataRetriever;
        this.urlHelper = urlHelper;
        this.localizationService = localizationService;
        this.pageHtmlRetriever = pageHtmlRetriever;
        this.contentLoader = contentLoader;
    }

    public async Task<AssessGeneralSeoResponse> AssessAsync(HttpRequest httpRequest, AssessGeneralSeoRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // A blank link, an unparsable link and an unsupported content type all end here with
            // the same invalid-link message.
            if (!TryGetSupportedContentReference(request.ContentLink, request.Language, out var contentReference))
            {
                return new AssessGeneralSeoResponse
                {
                    IsSuccess = false,
                    Message = localizationService.Translate(() => LocalizationResources.General.InvalidContentLink)
                };
            }

            var previewUrl = urlHelper.GetPreviewUrl(contentReference, request.Language);
            var publicUrl = urlHelper.GetPublicUrl(contentReference, request.Language, null);
            // Only the preview URL is fetched. The public URL is just carried into the context, as
            // is the returned status code.
            var (statusCode, htmlContent) = await pageHtmlRetriever.GetPagePreviewHtmlAsync(previewUrl, httpRequest);

            // Whitespace-only HTML counts as empty, so no rule runs on a page with no markup.
            if (string.IsNullOrWhiteSpace(htmlContent))
            {
                return new AssessGeneralSeoResponse
                {
                    IsSuccess = false,
                    Message = localizationService.Translate(() => LocalizationResources.General.EmptyContent)
                };
            }
            var result = new GeneralPageSeoAssessmentContext(
                    contentReference,
                    request.Language,
                    previewUrl,
                    publicUrl,
                    statusCode,
                    htmlContent,
                    true);

            // The cancellation token reaches only this call; the HTML fetch above does not receive
            // it.
            var (totalScore, resultCategory) = await pageSeoAssessor.AssessInParallelAsync(result, cancellationToken);

            Dictionary<string, List<AssessmentResult>> results = new();

            foreach (var kvp in resultCategory)
            {
                // Each category's value holds several result sequences, which are concatenated.
                // For example, sequences of 1 and 2 results become one list of 3 under the
                // category's key. Categories that share a key overwrite one another.
                results[kvp.Key.GetKey()] = kvp.Value.Values.SelectMany(x => x).ToList();
            }

            return new AssessGeneralSeoResponse
            {
                Data = new AssessGeneralSeoModel
                {
                    SeoData = seoDataRetriever.Get(result, contentReference, request.Language),
                    TotalScore = totalScore,
                    Results = results
                }
            };
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, at error level. The caller gets a generic
            // localized failure instead of the exception.
            Logger.Log(Level.Error, ex.Message);
            return new AssessGeneralSeoResponse
            {
                IsSuccess = false,
                Message = localizationService.Translate(() => LocalizationResources.Assessment.UnableToAnalyzePage)
            };
        }
    }

    /// <summary>
    /// Returns false for blank text, for text the ContentReference constructor rejects, or for
    /// content the support check refuses in that language. contentReference stays EmptyReference in
    /// the first two cases.
    /// </summary>
    private bool TryGetSupportedContentReference(string contentLink, string language, out ContentReference contentReference)
    {
        contentReference = ContentReference.EmptyReference;

        if (string.IsNullOrWhiteSpace(contentLink))
        {
            return false;
        }

        try
        {
            contentReference = new ContentReference(contentLink);
        }
        catch
        {
            return false;
        }

        return AssessmentContentTypeSupport.IsSupportedContentType(contentLoader, contentReference, language);
    }
}

/// <summary>
/// A thin HTTP wrapper: ValidateInput and HandleException are applied to Assess, and ToActionResult
/// turns the service response into the action result.
/// </summary>
public class GeneralSeoAssessmentController : AiApiControllerBase
{
    private readonly GeneralSeoAssessmentService _service;

    public GeneralSeoAssessmentController(GeneralSeoAssessmentService service)
    {
        _service = service;
    }

    [HttpPost]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<AssessGeneralSeoResponse>> Assess([FromBody] AssessGeneralSeoRequest request, CancellationToken cancellationToken)
    {
        // HttpContext.Request is passed so the service can fetch the preview page with the current
        // request.
        var result = await _service.AssessAsync(HttpContext.Request, request, cancellationToken);

        return result.ToActionResult(this);
    }
}

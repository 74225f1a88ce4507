/*
 * Exposes a POST endpoint that takes a keyword, a content link string and a language, passes them
 * with the current HTTP request to KeywordSeoAssessmentService, and turns the service's response
 * into an action result. The request and model types set the JSON shape: a total score and the
 * page's SEO data, plus assessment results grouped under string category keys.
 */
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Assessors;
using EPiServer.Core;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using EPiServer.Logging;
using System.Threading;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Pages;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;

public class KeywordSeoAssessmentController : AiApiControllerBase
{
    private readonly KeywordSeoAssessmentService service;

    public KeywordSeoAssessmentController(
        KeywordSeoAssessmentService service) => this.service = service;

    [HttpPost]
    [ValidateInput]
    [HandleException]
    public async Task<ActionResult<AssessKeywordSeoResponse>> Assess(
        [FromBody] AssessKeywordSeoRequest request,
        CancellationToken cancellationToken)
    {
        // The HttpRequest is forwarded so the service can fetch the page's preview HTML within
        // this request, and the service reports failures as an unsuccessful response instead of
        // throwing.
        return (await this.service.AssessAsync(HttpContext.Request, request, cancellationToken)).ToActionResult(this);
    }
}

public class AssessKeywordSeoRequest
{
    [Required]
    public required string Keyword { get; init; }

    /// <summary>
    /// The service parses this string as a ContentReference, and an unparseable value yields an
    /// invalid-content-link message.
    /// </summary>
    [Required]
    public required string ContentLink { get; init; }

    [Required]
    public required string Language { get; init; }
}

public class AssessKeywordSeoModel
{
    public double TotalScore { get; init; }

    public PageSeoData SeoData { get; init; } = new();

    /// <summary>
    /// Each key is a category key string, and each value is that category's results as one flat
    /// sequence.
    /// </summary>
    public Dictionary<string, IEnumerable<AssessmentResult>> Results { get; init; } = [];
}

public class AssessKeywordSeoResponse : ResultDataResponse<AssessKeywordSeoModel>;

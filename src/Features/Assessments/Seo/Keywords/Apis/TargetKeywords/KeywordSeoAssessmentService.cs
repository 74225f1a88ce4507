/*
 * Runs a target-keyword SEO assessment for one page in one language. It parses the content link,
 * resolves the preview and public URLs, fetches the rendered preview HTML, and combines these with
 * the keyword into a TargetKeywordPageAssessmentContext. A blank keyword skips the assessor and
 * returns only the page's SEO data with a zero score. Otherwise the assessor's nested per-category
 * results are flattened into one list per category key. Any exception is logged and returned as an
 * unsuccessful response with a localized message.
 */
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Assessors;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Pages;
using Microsoft.AspNetCore.Http;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;

public class KeywordSeoAssessmentService(
    ITargetKeywordSeoAssessor assessor,
    IPageSeoDataRetriever seoDataRetriever,
    OptimizelyUrlHelper urlHelper,
    ILocalizationService localizationService,
    PageHtmlRetriever pageHtmlRetriever)
{
    protected ILogger Logger { get; } = LogManager.GetLogger(typeof(KeywordSeoAssessmentService));

    public async Task<AssessGeneralSeoResponse> AssessAsync(HttpRequest httpRequest, AssessKeywordSeoRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // An unparseable link returns early, before any URL or HTML work is done.
            if (!ContentReference.TryParse(request.ContentLink, out var contentReference))
            {
                return new AssessGeneralSeoResponse
                {
                    IsSuccess = false,
                    Message = localizationService.Translate(() => LocalizationResources.General.InvalidContentLink)
                };
            }

            var previewUrl = urlHelper.GetPreviewUrl(contentReference, request.Language);
            var publicUrl = urlHelper.GetPublicUrl(contentReference, request.Language);
            // The HTML is fetched before the keyword check, so a blank keyword still triggers the
            // fetch.
            var pageHtml = await pageHtmlRetriever.GetPagePreviewHtmlAsync(previewUrl, httpRequest);

            var context = new TargetKeywordPageAssessmentContext(
                contentReference, request.Language, previewUrl, publicUrl, pageHtml.Result, request.Keyword);

            // Whitespace-only keywords count as blank, giving an empty category map and a
            // TotalScore of 0.
            if (string.IsNullOrWhiteSpace(request.Keyword))
            {
                return new AssessGeneralSeoResponse
                {
                    Data = new AssessGeneralSeoModel
                    {
                        SeoData = seoDataRetriever.Get(context, contentReference, request.Language),
                        TotalScore = 0,
                        Results = new Dictionary<string, List<AssessmentResult>>()
                    }
                };
            }

            var (totalScore, assessments) = await assessor.AssessAsync(context, cancellationToken);

            var results = new Dictionary<string, List<AssessmentResult>>();

            foreach (var pair in assessments)
            {
                // Each category holds a dictionary of result lists, and SelectMany joins them:
                // inner lists of 2 and 3 results become one list of 5 under the category's
                // GetKey() string. Because the indexer assigns, two categories with the same key
                // keep only the last.
                results[pair.Key.GetKey()] = pair.Value.Values.SelectMany(x => x).ToList();
            }

            return new AssessGeneralSeoResponse
            {
                Data = new AssessGeneralSeoModel
                {
                    SeoData = seoDataRetriever.Get(context, contentReference, request.Language),
                    TotalScore = totalScore,
                    Results = results
                }
            };
        }
        catch (Exception ex)
        {
            // Cancellation also ends up here, because OperationCanceledException derives from
            // Exception, so it is reported as an analysis failure.
            Logger.Log(Level.Error, ex.Message);

            return new AssessGeneralSeoResponse
            {
                IsSuccess = false,
                Message = localizationService.Translate(() => LocalizationResources.Assessment.UnableToAnalyzePage)
            };
        }
    }
}

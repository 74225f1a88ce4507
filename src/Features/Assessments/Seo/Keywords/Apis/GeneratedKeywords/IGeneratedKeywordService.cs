/*
 * Lists generated keywords and generates new ones. Generation also receives the raw ASP.NET Core
 * HttpRequest alongside its input, while listing takes only the input.
 */
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;

public interface IGeneratedKeywordService
{
    Task<ListGeneratedKeywordsResponse> ListAsync(ListGeneratedKeywordsInput input, CancellationToken cancellationToken = default);
    Task<GenerateKeywordsResponse> GenerateAsync(HttpRequest httpRequest, GenerateKeywordsInput input, CancellationToken cancellationToken = default);
}

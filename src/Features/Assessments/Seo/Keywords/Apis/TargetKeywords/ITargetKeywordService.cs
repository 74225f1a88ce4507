/*
 * Contract for managing target keywords. List, create and update take input objects, while delete
 * takes only the keyword Guid. Each returns its own response type.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;

public interface ITargetKeywordService
{
    Task<ListTargetKeywordsResponse> ListAsync(ListTargetKeywordsInput input, CancellationToken cancellationToken = default);
    Task<CreateTargetKeywordResponse> CreateAsync(CreateTargetKeywordInput input, CancellationToken cancellationToken = default);
    Task<DeleteTargetKeywordResponse> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<UpdateTargetKeywordResponse> UpdateAsync(UpdateTargetKeywordInput input, CancellationToken cancellationToken = default);
}

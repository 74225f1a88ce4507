/*
 * Declares the FAQ operations: create, update, lock, suggest one or many, handle deletion,
 * restore, reorder and translate. Every call is asynchronous and takes its own input type. Each
 * also requires a cancellation token with no default, so callers must pass one, even
 * CancellationToken.None.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public interface IFaqService
{
    Task<CreateFaqResponse> CreateAsync(CreateFaqInput input, CancellationToken cancellationToken);
    Task<UpdateFaqResponse> UpdateAsync(UpdateFaqInput input, CancellationToken cancellationToken);
    Task<LockFaqResponse> LockAsync(LockFaqInput input, CancellationToken cancellationToken);
    Task<SuggestFaqResponse> SuggestFaqAsync(SuggestFaqInput input, CancellationToken cancellationToken);
    Task<SuggestFaqsResponse> SuggestFaqsAsync(SuggestFaqsInput input, CancellationToken cancellationToken);
    Task<HandleFaqDeletionResponse> HandleDeletionAsync(HandleFaqDeletionInput input, CancellationToken cancellationToken);
    Task<RestoreFaqResponse> RestoreAsync(RestoreFaqInput input, CancellationToken cancellationToken);
    Task<ReorderFaqResponse> ReorderAsync(ReorderFaqInput input, CancellationToken cancellationToken);
    Task<TranslateFaqsResponse> TranslateFaqsAsync(TranslateFaqsInput input, CancellationToken cancellationToken);
}

namespace Dorvatix.CMS.AiAssistant.Faqs;

/// <summary>
/// Service behind the FAQ gadget. Loading and saving a draft take no cancellation token, while
/// generating, translating and regenerating do. Every operation returns the same FaqGadgetResponse
/// shape.
/// </summary>
public interface IFaqGadgetService
{
    Task<FaqGadgetResponse> LoadAsync(FaqGadgetLoadInput input);
    Task<FaqGadgetResponse> GenerateAsync(FaqGadgetGenerateInput input, CancellationToken cancellationToken);
    Task<FaqGadgetResponse> TranslateAsync(FaqGadgetTranslateInput input, CancellationToken cancellationToken);
    Task<FaqGadgetResponse> RegenerateAsync(FaqGadgetRegenerateInput input, CancellationToken cancellationToken);
    Task<FaqGadgetResponse> SaveDraftAsync(FaqGadgetSaveDraftInput input);
}

/*
 * The FAQ gadget's AI steps. Each one sends one FAQ request through TextSuggestionService (so the
 * access guard, the licence checks and the resolved connector apply), with the FaqPrompt mode and
 * the FAQs the prompt needs as prompt sections, and reads the FAQ JSON (or plain text) that comes
 * back. The reply is fitted into the current list with FaqSuggestionMerger: locked rows stay,
 * rewritten rows keep their ids, new rows are appended. A failed call, or a reply that is not the
 * expected shape, is refused with the service's message or a FailToSuggest/FailToTranslate text.
 */
using System.Globalization;
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqGadgetAi
{
    private const string FaqGenerationPromptTypeKey = "FaqGenerationPromptType";
    private const string TargetCultureKey = "TargetCulture";

    private readonly TextSuggestionService _textSuggestionService;
    private readonly FaqGadgetRefusals _refusals;

    public FaqGadgetAi(TextSuggestionService textSuggestionService, FaqGadgetRefusals refusals)
    {
        _textSuggestionService = textSuggestionService;
        _refusals = refusals;
    }

    /// <summary>One generation over a resolved list, its source and the editor's current rows.</summary>
    internal sealed record Generation(
        ResolvedFaqList List,
        FaqGadgetSource Source,
        FaqGadgetGenerationInput Input,
        List<FaqModel> CurrentFaqs);

    /// <summary>Keeps every current row and appends new FAQs whose questions are not there yet.</summary>
    public async Task<IReadOnlyList<FaqModel>> SuggestMoreAsync(Generation generation, CancellationToken cancellationToken)
    {
        var reference = FaqSuggestionMerger.GetReferenceFaqs(generation.CurrentFaqs);
        var text = await SuggestAsync(generation, FaqGenerationPromptType.GenerateAdditional,
            ExistingFaqsSection(reference), cancellationToken);
        return FaqSuggestionMerger.AppendGeneratedFaqs(generation.CurrentFaqs, ParseList(text));
    }

    /// <summary>Rewrites the unlocked rows (keeping their ids) and adds FAQs for uncovered content.</summary>
    public async Task<IReadOnlyList<FaqModel>> RegenerateAllAsync(Generation generation, IReadOnlySet<Guid> lockedFaqIds, CancellationToken cancellationToken)
    {
        var reference = FaqSuggestionMerger.GetReferenceFaqs(generation.CurrentFaqs);
        var text = await SuggestAsync(generation, FaqGenerationPromptType.RegenerateAll,
            ExistingFaqsSection(reference), cancellationToken);
        return FaqSuggestionMerger.MergeGeneratedFaqs(generation.CurrentFaqs, ParseList(text), lockedFaqIds);
    }

    /// <summary>
    /// Replaces one row's text: rephrased (GenerateWithExistingRephrased), a newly generated FAQ
    /// that the other rows do not cover (GenerateWithNoneRephrased), or the row translated into the
    /// list's language (TranslateExisting). The other rows are returned unchanged.
    /// </summary>
    public async Task<IReadOnlyList<FaqModel>> RewriteAsync(Generation generation, FaqModel faq,
        FaqGenerationPromptType promptType, CancellationToken cancellationToken)
    {
        FaqModel rewritten;
        switch (promptType)
        {
            case FaqGenerationPromptType.GenerateWithExistingRephrased:
                rewritten = ParseOne(await SuggestAsync(generation, FaqGenerationPromptType.RewriteExisting,
                    [Section(PromptSection.ExistingFaqSectionName, PromptSection.ExistingFaqOrder, ToAiFaq(faq))], cancellationToken));
                break;
            case FaqGenerationPromptType.GenerateWithNoneRephrased:
                var others = FaqSuggestionMerger.GetReferenceFaqs(generation.CurrentFaqs.Where(x => x.Id != faq.Id).ToList());
                rewritten = ParseList(await SuggestAsync(generation, FaqGenerationPromptType.GenerateAdditional,
                    ExistingFaqsSection(others), cancellationToken)).FirstOrDefault();
                break;
            case FaqGenerationPromptType.TranslateExisting:
                rewritten = ParseList(await SuggestAsync(generation, FaqGenerationPromptType.Translate,
                    [Section(PromptSection.TranslateFaqsSectionName, PromptSection.TranslateFaqsOrder, new[] { ToAiFaq(faq) })],
                    cancellationToken, GetCulture(generation.List, generation.Input))).FirstOrDefault();
                break;
            default:
                throw _refusals.Because(() => LocalizationResources.Faq.General.FailToSuggest);
        }

        if (rewritten is null || string.IsNullOrWhiteSpace(rewritten.Question))
        {
            throw _refusals.Because(() => LocalizationResources.Faq.General.FailToSuggest);
        }

        return FaqSuggestionMerger.ReplaceText(generation.CurrentFaqs, faq.Id, rewritten.Question, rewritten.Answer ?? string.Empty);
    }

    /// <summary>Translates the source FAQs into the list's language, in their order.</summary>
    public async Task<IReadOnlyList<FaqModel>> TranslateAsync(ResolvedFaqList list, FaqGadgetTranslateInput input,
        List<FaqModel> sourceFaqs, CancellationToken cancellationToken)
    {
        var reference = FaqSuggestionMerger.GetReferenceFaqs(sourceFaqs);
        if (reference.Count == 0)
        {
            throw _refusals.Because(() => LocalizationResources.Faq.General.FailToTranslate);
        }

        var faqsJson = UnifiedJsonSerializer.Serialize(reference.Select(ToAiFaq));
        var response = await _textSuggestionService.SuggestTextAsync(CreateRequest(
            list,
            list.Source,
            input,
            faqsJson,
            FaqGenerationPromptType.Translate,
            [Section(PromptSection.TranslateFaqsSectionName, PromptSection.TranslateFaqsOrder, reference.Select(ToAiFaq))],
            GetCulture(list, input),
            input.SourceLanguage), cancellationToken);
        EnsureSuccess(response);

        var translated = TryParseList(response.Text);
        if (translated is null || translated.Count == 0)
        {
            throw _refusals.Because(() => LocalizationResources.Faq.General.FailToTranslate);
        }

        return translated.Select(x => new FaqModel
        {
            Id = x.Id,
            Question = x.Question ?? string.Empty,
            Answer = x.Answer ?? string.Empty,
            Status = FaqStatus.New
        }).ToList();
    }

    private async Task<string> SuggestAsync(Generation generation, FaqGenerationPromptType promptType,
        IEnumerable<PromptSection> sections, CancellationToken cancellationToken, CultureInfo targetCulture = null)
    {
        var response = await _textSuggestionService.SuggestTextAsync(CreateRequest(
            generation.List,
            generation.Source,
            generation.Input,
            generation.Input.Text,
            promptType,
            sections,
            targetCulture,
            generation.Input.SourcePropertyLanguage), cancellationToken);
        EnsureSuccess(response);
        return response.Text;
    }

    /// <summary>
    /// An FAQ request on the list's language, read from the source content (or the editor's text
    /// when there is one).
    /// </summary>
    internal static SuggestTextRequest CreateRequest(ResolvedFaqList list, FaqGadgetSource source,
        FaqGadgetOperationInput input, string text, FaqGenerationPromptType promptType,
        IEnumerable<PromptSection> sections, CultureInfo targetCulture, string sourcePropertyLanguage)
    {
        var additionalData = new Dictionary<string, object>
        {
            [FaqGenerationPromptTypeKey] = promptType,
            [AiRequestModelBuilder.AdditionalPromptSectionsKey] = sections.ToList()
        };
        if (targetCulture != null)
        {
            additionalData[TargetCultureKey] = targetCulture;
        }

        return new SuggestTextRequest
        {
            Instruction = AiInstructions.Faq,
            InstructionType = AiInstructionTypes.SuggestionFromSources,
            ContentId = source?.ContentLink ?? list.OwnerLink?.ToString() ?? string.Empty,
            PropertyName = list.PropertyPath,
            SourcePropertyName = source?.SourcePropertyName,
            SourcePropertyCombinationType = source?.PropertyCombinationType ?? PropertyCombinationType.And,
            SourcePropertyLanguage = string.IsNullOrWhiteSpace(sourcePropertyLanguage) ? list.Language : sourcePropertyLanguage,
            Language = list.Language ?? input.Language,
            Text = text,
            IsHtml = input.IsHtml,
            AdditionalData = additionalData
        };
    }

    private void EnsureSuccess(SuggestTextResponse response)
    {
        if (!response.IsSuccess)
        {
            throw _refusals.Because(response.ErrorMessage);
        }
    }

    private List<FaqModel> ParseList(string text) =>
        TryParseList(text) ?? throw _refusals.Because(() => LocalizationResources.Faq.General.FailToSuggest);

    private FaqModel ParseOne(string text)
    {
        try
        {
            return FaqModelHelpers.DeserializeFaq(text);
        }
        catch (JsonException)
        {
            throw _refusals.Because(() => LocalizationResources.Faq.General.FailToSuggest);
        }
    }

    private static List<FaqModel> TryParseList(string text)
    {
        try
        {
            return FaqModelHelpers.DeserializeFaqList(text);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static CultureInfo GetCulture(ResolvedFaqList list, FaqGadgetOperationInput input) =>
        CultureHelpers.GetCultureInfo(list.Language ?? input.Language);

    private static IEnumerable<PromptSection> ExistingFaqsSection(IReadOnlyCollection<FaqModel> faqs) =>
        faqs.Count == 0
            ? []
            : [Section(PromptSection.ExistingFaqsSectionName, PromptSection.ExistingFaqsOrder, faqs.Select(ToAiFaq))];

    private static PromptSection Section(string name, int order, object content) => new()
    {
        SectionName = name,
        Order = order,
        SectionContent = UnifiedJsonSerializer.Serialize(content)
    };

    private static object ToAiFaq(FaqModel faq) => new { id = faq.Id, question = faq.Question, answer = faq.Answer };
}

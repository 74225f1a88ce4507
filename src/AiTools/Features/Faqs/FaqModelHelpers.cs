/*
 * Turns AI-generated FAQ text into FaqModel lists and merges them with the FAQs stored in the CMS.
 * Suggestion text is unwrapped from an optional code fence and then deserialized.
 * SyncCurrentFaqsFromCms rebuilds the working list from the CMS baseline, and the
 * ConvertToViewModels overloads pair each suggestion with its stored question and answer for the
 * editor. ResolveConverter picks each FAQ's IFaqModelConverter, which decides the XHTML flags.
 * FAQs are matched only by Id throughout.
 */
using Dorvatix.CMS.AiAssistant.Json;
using EPiServer.Core.Transfer;
using Dorvatix.CMS.AiAssistant.Faqs;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

internal static class FaqModelHelpers
{
    private const string CodeFence = "```";

    public static List<FaqModel> DeserializeFaqList(string? suggestedTextString)
    {
        var json = StripCodeBlock(suggestedTextString);
        // Empty or whitespace-only text gives an empty list without calling the serializer; a null
        // deserialization result also becomes empty.
        return json.Length > 0
            ? UnifiedJsonSerializer.Deserialize<List<FaqModel>>(json) ?? []
            : [];
    }

    public static FaqModel? DeserializeFaq(string? suggestedTextString)
    {
        var json = StripCodeBlock(suggestedTextString);
        return json.Length > 0
            ? UnifiedJsonSerializer.Deserialize<FaqModel>(json)
            : null;
    }

    // AI models may wrap structured responses in ``` fences; strip them before deserializing.
    private static string StripCodeBlock(string? text)
    {
        var trimmed = text?.Trim() ?? string.Empty;
        // The length check stops a short string such as a lone ``` from matching both StartsWith
        // and EndsWith on the same characters. For "```" (3 chars, under 6) the slice below would
        // have its end before its start.
        if (trimmed.Length < CodeFence.Length * 2
            || !trimmed.StartsWith(CodeFence, StringComparison.Ordinal)
            || !trimmed.EndsWith(CodeFence, StringComparison.Ordinal))
        {
            return trimmed;
        }

        var inner = trimmed[CodeFence.Length..^CodeFence.Length];

        // Drop an optional language tag (json, c#, ...) right after the opening fence.
        var contentStart = 0;
        // Example: "```json\n[{...}]\n```" gives inner "json\n[{...}]\n". The loop skips j, s, o,
        // n and stops at the newline, and Trim leaves "[{...}]". With "```{...}```" it stops at
        // once on the brace.
        while (contentStart < inner.Length
            && !char.IsWhiteSpace(inner[contentStart])
            && inner[contentStart] is not '[' and not '{')
        {
            contentStart++;
        }

        return inner[contentStart..].Trim();
    }

    public static IEnumerable<FaqViewModel> ConvertToViewModels(
        IFaqModelConverter converter,
        List<FaqModel> faqsFromSuggestedText,
        IEnumerable<FaqModel> currentFaqs)
    {
        var newFaqs = new List<FaqViewModel>();
        // Every row gets the same converter's XHTML flags.
        List<FaqViewModel> suggestedFaqs = faqsFromSuggestedText.Select(x => new FaqViewModel
        {
            Id = x.Id,
            Answer = x.Answer,
            Question = x.Question,
            Status = x.Status,
            ShouldDelete = x.ShouldDelete,
            Locked = x.Locked,
            TranslatedFrom = x.TranslatedFrom,
            IsXhtmlStringQuestion = converter.IsXhtmlStringQuestion,
            IsXhtmlStringAnswer = converter.IsXhtmlStringAnswer
        })
        .Where(x => (x.Status == FaqStatus.Existing && currentFaqs.Any(y => y.Id == x.Id)) || x.Status != FaqStatus.Existing)
        .ToList();

        // Matched stored FAQs write their text onto the suggestion's row. Unmatched ones become
        // Existing rows that hold only the stored text.
        foreach (FaqModel currentFaq in currentFaqs)
        {
            FaqViewModel? existingFaq = suggestedFaqs.FirstOrDefault(x => x.Id == currentFaq.Id);
            if (existingFaq is null)
            {
                newFaqs.Add(new FaqViewModel
                {
                    Id = currentFaq.Id,
                    CurrentQuestion = currentFaq.Question,
                    CurrentAnswer = currentFaq.Answer,
                    Status = FaqStatus.Existing,
                    IsXhtmlStringQuestion = converter.IsXhtmlStringQuestion,
                    IsXhtmlStringAnswer = converter.IsXhtmlStringAnswer
                });
            }
            else
            {
                existingFaq.CurrentQuestion = currentFaq.Question;
                existingFaq.CurrentAnswer = currentFaq.Answer;
            }
        }

        // Example: stored A, B and suggestions A (Existing), C (New), D (Existing, not stored)
        // give B, A, C. D is dropped, and unclaimed stored rows come first.
        return newFaqs.Concat(suggestedFaqs);
    }

    /// <summary>
    /// Same filter and ordering as the single-converter overload, but each row resolves its own
    /// converter. currentFaqs is read into a list once.
    /// </summary>
    public static List<FaqViewModel> ConvertToViewModels(
        IReadOnlyList<IFaqModelConverter> converters,
        List<FaqModel> faqsFromSuggestedText,
        IEnumerable<FaqModel> currentFaqs)
    {
        var currentFaqList = currentFaqs.ToList();
        var results = faqsFromSuggestedText
            .Where(x => x.Status != FaqStatus.Existing || currentFaqList.Any(y => y.Id == x.Id))
            .Select(faq =>
            {
                var currentFaq = currentFaqList.FirstOrDefault(x => x.Id == faq.Id);
                // Throws through ResolveConverter when a non-New suggestion has no converter on
                // itself or its stored match.
                return ConvertToViewModel(ResolveConverter(converters, faq, currentFaq), faq, currentFaq);
            })
            .ToList();

        var remaining = currentFaqList
            .Where(current => results.All(x => x.Id != current.Id))
            .Select(current =>
            {
                var converter = ResolveConverter(converters, current, current);
                return new FaqViewModel
                {
                    Id = current.Id,
                    CurrentQuestion = current.Question,
                    CurrentAnswer = current.Answer,
                    Status = FaqStatus.Existing,
                    IsXhtmlStringQuestion = converter.IsXhtmlStringQuestion,
                    IsXhtmlStringAnswer = converter.IsXhtmlStringAnswer
                };
            })
            .ToList();

        // Stored FAQs that no suggestion claimed are put before the suggestions.
        results.InsertRange(0, remaining);
        return results;
    }

    /// <summary>
    /// CurrentQuestion and CurrentAnswer stay null when there is no stored FAQ to pair with.
    /// </summary>
    public static FaqViewModel ConvertToViewModel(IFaqModelConverter faqModelConverter, FaqModel faq, FaqModel? currentFaq)
    {
        return new FaqViewModel
        {
            Id = faq.Id,
            Answer = faq.Answer,
            Question = faq.Question,
            CurrentAnswer = currentFaq?.Answer,
            CurrentQuestion = currentFaq?.Question,
            Status = faq.Status,
            Locked = faq.Locked,
            ShouldDelete = faq.ShouldDelete,
            TranslatedFrom = faq.TranslatedFrom,
            IsXhtmlStringQuestion = faqModelConverter.IsXhtmlStringQuestion,
            IsXhtmlStringAnswer = faqModelConverter.IsXhtmlStringAnswer
        };
    }

    public static List<FaqModel> SyncCurrentFaqsFromCms(List<FaqModel> faqsFromSuggestedText, IEnumerable<FaqModel> currentFaqs)
    {
        // The baseline copies the stored FAQs as Existing. The suggestion objects themselves are
        // then modified and placed into the result.
        var result = currentFaqs.Select(CreateCurrentCmsBaseline).ToList();

        foreach (FaqModel item in faqsFromSuggestedText)
        {
            FaqModel? existing = result.FirstOrDefault(x => x.Id == item.Id);
            if (existing is not null)
            {
                // A suggestion keeps its own converter and content-area item if set; otherwise it
                // inherits those of the stored FAQ it replaces.
                item.ModelConverter ??= existing.ModelConverter;
                item.ExistingContentAreaItem ??= existing.ExistingContentAreaItem;
                // Removing and then appending moves a matched FAQ to the end. A later suggestion
                // with the same Id replaces an earlier one the same way.
                result.Remove(existing);

                if (item.Status == FaqStatus.New)
                {
                    item.Status = FaqStatus.ExistingModified;
                }

                result.Add(item);
            }
            else if (item.Status != FaqStatus.Existing)
            {
                item.Status = FaqStatus.New;
                result.Add(item);
            }
        }

        return result;
    }

    /// <summary>
    /// Order matters: the same FAQs in a different order compare unequal. Only Id, Question and
    /// Answer are compared, with ordinal string equality; status and lock are ignored.
    /// </summary>
    public static bool CompareFaqs(IList<FaqModel> first, IList<FaqModel> second)
    {
        if (first.Count != second.Count)
        {
            return false;
        }

        for (int i = 0; i < first.Count; i++)
        {
            if (first[i].Id != second[i].Id
                || first[i].Question != second[i].Question
                || first[i].Answer != second[i].Answer)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A new object keeps sync status changes off the caller's stored FAQs. Locked, ShouldDelete
    /// and TranslatedFrom start at their defaults.
    /// </summary>
    private static FaqModel CreateCurrentCmsBaseline(FaqModel faq)
    {
        return new FaqModel
        {
            Id = faq.Id,
            Question = faq.Question,
            Answer = faq.Answer,
            Status = FaqStatus.Existing,
            ModelConverter = faq.ModelConverter,
            ExistingContentAreaItem = faq.ExistingContentAreaItem
        };
    }

    /// <summary>
    /// Order of precedence: the FAQ's own converter, then the stored FAQ's, then the first
    /// registered converter, which is used only for a New FAQ. Any other case throws. A New FAQ
    /// with an empty converters list also throws, with the message that has no Id.
    /// </summary>
    public static IFaqModelConverter ResolveConverter(
        IReadOnlyList<IFaqModelConverter> converters,
        FaqModel faq,
        FaqModel? currentFaq = null)
    {
        return (faq.ModelConverter
            ?? currentFaq?.ModelConverter
            ?? (faq.Status == FaqStatus.New
                ? converters.FirstOrDefault()
                : null))
            ?? throw new InvalidOperationException(faq.Status == FaqStatus.New
                ? "No FAQ model converter was resolved."
                : $"No FAQ model converter was resolved for FAQ {faq.Id}.");
    }
}

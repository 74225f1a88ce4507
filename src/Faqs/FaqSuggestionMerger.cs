/*
 * Combines AI-generated FAQs with the current list while honouring locked items and rejecting
 * duplicate questions. MergeGeneratedFaqs first reserves the questions of locked FAQs. It then
 * pairs each unlocked FAQ with a suggestion carrying the same ID. Remaining suggestions are handed
 * out in order to unpaired FAQs and finally appended as new items. Questions compare after
 * whitespace collapsing and ignoring case. Example: for current [A locked, B, C] and suggestions
 * [B:q1, q2, q2, q3], the result is [A, B with q1, C with q2, new q3].
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal static class FaqSuggestionMerger
{
    internal static List<FaqModel> MergeGeneratedFaqs(
        IReadOnlyList<FaqModel> currentFaqs,
        IEnumerable<FaqModel> generatedFaqs,
        IReadOnlySet<Guid> lockedFaqIds)
    {
        List<FaqModel> suggestionBuffer = [.. generatedFaqs];

        // Suggestions with an empty ID are left out of this lookup. For a repeated ID, only the
        // first suggestion can be paired.
        Dictionary<Guid, FaqModel> suggestionByCurrentId = suggestionBuffer
            .Where(x => x.Id != Guid.Empty)
            .GroupBy(x => x.Id)
            .ToDictionary(x => x.Key, x => x.First());

        HashSet<Guid> currentIds = currentFaqs
            .Where(x => x.Id != Guid.Empty)
            .Select(x => x.Id)
            .ToHashSet();

        // Locked questions are reserved before any pairing, so no suggestion can reuse a locked
        // FAQ's question.
        HashSet<string> takenQuestions = new(StringComparer.OrdinalIgnoreCase);

        foreach (FaqModel faq in currentFaqs.Where(x => lockedFaqIds.Contains(x.Id)))
        {
            AddQuestion(takenQuestions, faq.Question);
        }

        // Round 1: pair each unlocked FAQ with the suggestion that carries its ID.
        Dictionary<Guid, FaqModel> loyalSuggestions = [];
        foreach (FaqModel faq in currentFaqs
            .Where(x => lockedFaqIds.Contains(x.Id) == false))
        {
            if (faq.Id != Guid.Empty &&
                suggestionByCurrentId.TryGetValue(faq.Id, out FaqModel? loyalSuggestion))
            {
                // The paired suggestion is kept whether or not its question was already taken.
                loyalSuggestions.TryAdd(faq.Id, loyalSuggestion);
                // Removing the pair from the buffer stops it being handed out again in round 2 or
                // appended in round 3.
                suggestionBuffer.Remove(loyalSuggestion);
                AddQuestion(takenQuestions, loyalSuggestion.Question);
            }
        }

        // Round 2: iterate by current index.
        List<FaqModel> result = new(currentFaqs.Count + suggestionBuffer.Count);
        // IDs already placed in the result.
        HashSet<Guid> addedIds = [];

        // Guid.Empty counts as an ID here too, so only the first current FAQ with an empty ID is
        // kept.
        foreach (FaqModel currentFaq in currentFaqs)
        {
            // Skip duplicated ID entries; the first occurrence wins.
            if (!addedIds.Add(currentFaq.Id))
            {
                continue;
            }

            // Locked FAQ - pass through unchanged, never replaceable
            if (lockedFaqIds.Contains(currentFaq.Id))
            {
                result.Add(currentFaq);
                continue;
            }

            // Paired suggestion - its question and answer replace the current text.
            if (loyalSuggestions.TryGetValue(currentFaq.Id, out FaqModel? replacement))
            {
                result.Add(WithTextOf(currentFaq, replacement));
                continue;
            }

            // Pick the next suggestion that passes both the ID and question checks.
            result.Add(currentFaq);
            while (suggestionBuffer.Count > 0)
            {
                FaqModel suggestion = suggestionBuffer[0];
                suggestionBuffer.RemoveAt(0);

                if (TryAcquire(suggestion))
                {
                    result[result.Count - 1] = WithTextOf(currentFaq, suggestion);
                    break;
                }
            }
            // Suggestions exhausted -> keep the existing FAQ unchanged.
        }

        // Round 3: append remaining suggestions as new items. One whose ID is already in the
        // result is skipped.
        foreach (FaqModel leftover in suggestionBuffer)
        {
            // This check prevents the same GUID from appearing twice in the result.
            if (leftover.Id != Guid.Empty && addedIds.Contains(leftover.Id))
            {
                continue;
            }

            if (TryAcquire(leftover))
            {
                // Suggestions without an ID get a fresh GUID. Otherwise the suggestion's own ID is
                // kept.
                Guid id = leftover.Id == Guid.Empty ? Guid.NewGuid() : leftover.Id;
                addedIds.Add(id);
                result.Add(NewFaq(id, leftover));
            }
        }

        return result;

        // Question acquisition for a suggestion:
        //   - Unknown/new ID → take it when its question has not been used yet
        //   - ID of a current FAQ → rejected
        bool TryAcquire(FaqModel suggestion)
        {
            // Paired suggestions have already left the buffer. Any remaining suggestion with a
            // current ID therefore targets a locked FAQ or repeats an already paired ID, and it is
            // refused.
            if (suggestion.Id != Guid.Empty && currentIds.Contains(suggestion.Id))
            {
                return false;
            }

            return AddQuestion(takenQuestions, suggestion.Question);
        }
    }

    /// <summary>
    /// A blank question normalizes to "" and reports false, so suggestions without a question are
    /// never accepted through TryAcquire.
    /// </summary>
    private static bool AddQuestion(HashSet<string> questions, string? question)
    {
        string normalized = NormalizeQuestion(question);
        return normalized.Length > 0 && questions.Add(normalized);
    }

    /// <summary>
    /// Keeps every current FAQ as it is and appends only suggestions whose normalized question is
    /// not yet present. Each appended item gets a fresh GUID, whatever ID the suggestion had.
    /// </summary>
    internal static List<FaqModel> AppendGeneratedFaqs(
        IReadOnlyList<FaqModel> currentFaqs,
        IEnumerable<FaqModel> generatedFaqs)
    {
        HashSet<string> normalizedQuestions = currentFaqs
            .Select(x => NormalizeQuestion(x.Question))
            .Where(x => x.Length > 0)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        List<FaqModel> result = [.. currentFaqs];

        foreach (FaqModel suggestion in generatedFaqs)
        {
            string normalizedQuestion = NormalizeQuestion(suggestion.Question);
            if (normalizedQuestion.Length == 0 || !normalizedQuestions.Add(normalizedQuestion))
            {
                continue;
            }

            result.Add(NewFaq(Guid.NewGuid(), suggestion));
        }

        return result;
    }

    /// <summary>
    /// Drops FAQs whose question and answer are both blank.
    /// </summary>
    internal static List<FaqModel> GetReferenceFaqs(IReadOnlyList<FaqModel> currentFaqs) =>
        currentFaqs.Where(x => string.IsNullOrWhiteSpace(x.Question) == false || string.IsNullOrWhiteSpace(x.Answer) == false).ToList();

    /// <summary>
    /// Null leaves a field unchanged, while an empty string overwrites it. Every FAQ sharing faqId
    /// is rewritten.
    /// </summary>
    internal static List<FaqModel> ReplaceText(
        IReadOnlyList<FaqModel> currentFaqs,
        Guid faqId,
        string? question,
        string? answer) =>
        currentFaqs.Select<FaqModel, FaqModel>(faq => faq.Id != faqId ? faq : new FaqModel()
        {
            Id = faq.Id,
            Question = question ?? faq.Question,
            Answer = answer ?? faq.Answer,
            Status = faq.Status
        }).ToList();

    /// <summary>
    /// A null separator array splits on any whitespace. Example: "  What  is\tX " becomes "What is
    /// X".
    /// </summary>
    private static string NormalizeQuestion(string? question) =>
        string.Join(' ', (question ?? string.Empty).Split(default(char[]), StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// The current FAQ's ID is kept and the item is marked Existing, even when the text is new.
    /// </summary>
    private static FaqModel WithTextOf(FaqModel currentFaq, FaqModel suggestion) =>
        new()
        {
            Id = currentFaq.Id,
            Question = suggestion.Question,
            Answer = suggestion.Answer,
            Status = FaqStatus.Existing
        };

    /// <summary>
    /// A null answer becomes empty; the question is copied as is.
    /// </summary>
    private static FaqModel NewFaq(Guid id, FaqModel suggestion) =>
        new()
        {
            Id = id,
            Question = suggestion.Question,
            Answer = suggestion.Answer ?? string.Empty,
            Status = FaqStatus.New
        };
}

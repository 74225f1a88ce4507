/*
 * Drives the FAQ gadget service on the editor test site. Load resolves the page's FAQ property,
 * its source and its current items. The target and source it returns go back unchanged as
 * ResolvedContext to Generate and Regenerate, and both calls end at the licence refusal. The merge
 * of suggestions into the current list is checked separately through FaqSuggestionMerger.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Editor;

[Collection(nameof(EditorSite))]
public class FaqGadgetTests
{
    [Fact]
    public async Task Load_reads_the_page_faqs_with_their_target_and_source_and_generate_is_refused_by_the_licence()
    {
        var gadget = EditorSite.Start().GetRequiredService<IFaqGadgetService>();

        // The lower-case path "faqs" still resolves to the Faqs property.
        var loaded = await gadget.LoadAsync(new FaqGadgetLoadInput { ContextContentId = "5", TargetPropertyPath = "faqs", Language = "en" });

        Assert.True(loaded.IsSuccess, loaded.Message);
        var faq = Assert.Single(loaded.Data.Faqs);
        Assert.Equal(("What are metrics?", "Numbers over time."), (faq.Question, faq.Answer));
        Assert.Equal("Faqs", loaded.Data.Target.TargetPropertyName);
        Assert.Equal("MainBody", loaded.Data.Source.SourcePropertyName);
        // CanGenerate is true, yet the generate call below is refused by the licence check.
        Assert.True(loaded.Data.CanGenerate);

        var generated = await gadget.GenerateAsync(new FaqGadgetGenerateInput
        {
            ContextContentId = "5",
            TargetPropertyPath = "Faqs",
            Language = "en",
            ResolvedContext = new FaqGadgetResolvedContext { Target = loaded.Data.Target, Source = loaded.Data.Source },
            CurrentFaqs = [faq]
        }, CancellationToken.None);

        Assert.False(generated.IsSuccess);
        Assert.Equal(LicenseService.RefusalMessage, generated.Message);
    }

    [Fact]
    public async Task Regenerate_with_the_default_prompt_type_reaches_the_ai_call()
    {
        var gadget = EditorSite.Start().GetRequiredService<IFaqGadgetService>();
        var loaded = await gadget.LoadAsync(new FaqGadgetLoadInput { ContextContentId = "5", TargetPropertyPath = "Faqs", Language = "en" });
        var faq = Assert.Single(loaded.Data.Faqs);

        // FaqId names the single loaded FAQ, so the rewrite targets an item that exists and the
        // call gets as far as the licence check.
        var rewritten = await gadget.RegenerateAsync(new FaqGadgetRegenerateInput
        {
            ContextContentId = "5",
            TargetPropertyPath = "Faqs",
            Language = "en",
            ResolvedContext = new FaqGadgetResolvedContext { Target = loaded.Data.Target, Source = loaded.Data.Source },
            CurrentFaqs = [faq],
            FaqId = faq.Id
        }, CancellationToken.None);

        Assert.Equal(LicenseService.RefusalMessage, rewritten.Message);
    }

    /// <summary>
    /// An indexed path into an item is not found at all, while Heading is found but refused because
    /// it has no FAQ generator.
    /// </summary>
    [Theory]
    [InlineData("Faqs[0].Question", "The property Faqs[0].Question could not be found in the content.")]
    [InlineData("Heading", "This property is not configured as an AI FAQ list.")]
    public async Task Load_refuses_a_path_that_is_not_an_ai_faq_list(string path, string message)
    {
        var gadget = EditorSite.Start().GetRequiredService<IFaqGadgetService>();

        var loaded = await gadget.LoadAsync(new FaqGadgetLoadInput { ContextContentId = "5", TargetPropertyPath = path, Language = "en" });

        Assert.False(loaded.IsSuccess);
        Assert.Equal(message, loaded.Message);
    }

    [Fact]
    public void Regenerate_keeps_a_current_faq_that_no_suggestion_replaces()
    {
        FaqModel first = new() { Id = Guid.NewGuid(), Question = "What are metrics?", Answer = "Numbers over time." };
        FaqModel second = new() { Id = Guid.NewGuid(), Question = "What are traces?", Answer = "Request paths." };

        // The suggestion carrying first's id replaces first in place. Second, which no suggestion
        // matches, keeps its position. The third argument is an empty set.
        var merged = FaqSuggestionMerger.MergeGeneratedFaqs([first, second],
            [new FaqModel { Id = first.Id, Question = "What is a metric?", Answer = "A number over time." }], new HashSet<Guid>());

        Assert.Equal([(first.Id, "What is a metric?"), (second.Id, "What are traces?")], merged.Select(x => (x.Id, x.Question)));
    }
}

/*
 * Tests prompt building, streaming and property text loading on the editor test site. Request
 * fills a SuggestTextRequest for the MetaTitle property with Heading as its source, page 5 and
 * English unless a test sets otherwise. Services are resolved from EditorSite.Start and called
 * directly. The streaming test captures the response body in a MemoryStream.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Dorvatix.Licensing;
using EPiServer.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Editor;

[Collection(nameof(EditorSite))]
public class TextSuggestionTests
{
    private static SuggestTextRequest Request(string instruction, string instructionType, string contentId = "5", string? text = null,
        string? tone = null, string? format = null, string? length = null, string language = "en") => new()
    {
        ContentId = contentId,
        PropertyName = "MetaTitle",
        SourcePropertyName = "Heading",
        Text = text,
        Instruction = instruction,
        InstructionType = instructionType,
        Tone = tone,
        Format = format,
        Length = length,
        Language = language
    };

    /// <summary>
    /// The length "&lt; 150 chars" becomes "under 150 characters". "en" is named English (United
    /// States) and "sv" is named Swedish (Sweden).
    /// </summary>
    [Theory]
    // Registered tone/format/length names become their descriptions; unknown ones pass through as given.
    [InlineData(AiInstructions.Suggest, "Professional", "Paragraph", "< 150 chars", "sv", "Write a paragraph under 150 characters in Swedish (Sweden) with professional tone, based on")]
    [InlineData(AiInstructions.Suggest, "Witty", "Haiku", null, "en", "Write Haiku in English (United States) with Witty tone, based on")]
    [InlineData(AiInstructions.MetaTitle, "Enthusiastic", null, null, "sv", "Generate a enthusiastic SEO-friendly meta title (50–60 characters) in Swedish (Sweden) based on")]
    public async Task Prompt_renders_the_instructions_for_a_page_property_with_tone_format_length_and_language(
        string instruction, string tone, string? format, string? length, string language, string expected)
    {
        var services = EditorSite.Start();

        var prompt = await services.GetRequiredService<TextSuggestionService>().GeneratePromptTextAsync(
            Request(instruction, AiInstructionTypes.SuggestionFromSources, tone: tone, format: format, length: length, language: language));

        // Every prompt opens with the #[Instructions] section.
        Assert.StartsWith("#[Instructions]", prompt);
        Assert.Contains(expected, prompt);
    }

    [Theory]
    [InlineData("5", true)]
    [InlineData("999", false)]
    public async Task Generate_streams_the_licence_refusal_or_the_access_error_instead_of_text(string contentId, bool exists)
    {
        var services = EditorSite.Start();
        // The body is a MemoryStream so everything streamed to it can be read back afterwards.
        var context = new DefaultHttpContext { Response = { Body = new MemoryStream() } };

        // Page 5 exists, so its stream ends with the licence refusal. Page 999 is not in the
        // content file, so its stream ends with the not-accessible message.
        await services.GetRequiredService<TextSuggestionService>().SuggestTextAsStreamAsync(
            context.Response, Request(AiInstructions.MetaTitle, AiInstructionTypes.SuggestionFromSources, contentId) with { IsInteractive = true });

        Assert.EndsWith(exists ? LicenseService.RefusalMessage : LocalizationResources.TextSuggestion.ContentNotAccessible,
            Encoding.UTF8.GetString(((MemoryStream)context.Response.Body).ToArray()));
    }

    [Fact]
    public async Task Tokens_are_replaced_by_property_text_in_the_token_language_and_unknown_ones_stay()
    {
        var services = EditorSite.Start();

        // A token without a prefix uses the request language (en), a prefixed token reads that
        // language version, and a name that matches no property stays as typed.
        var model = await services.GetRequiredService<AiRequestModelBuilder>().BuildAiRequestModelAsync(
            Request(AiInstructions.Suggest, AiInstructionTypes.Suggestion, text: "Compare ::Heading:: with ::sv-Heading:: and ::Nothing::"));

        Assert.Equal("Compare Observability tools with Verktyg för observerbarhet and ::Nothing::", model.ProcessedText);
    }

    /// <summary>
    /// In the first row, MainBody's text and the block's text are joined with no space between
    /// them. In the Or row, the Swedish version has no MetaTitle, so Heading's Swedish text is
    /// taken.
    /// </summary>
    [Theory]
    // Html is flattened and decoded; content area blocks end in a period and excluded properties are left out; runs of spaces in block text become one.
    [InlineData(PropertyCombinationType.And, "MainBody,Teasers", "en", "Metrics show how a system behaves & changes.Dashboards gather both.")]
    // A local block's excluded properties are left out too.
    [InlineData(PropertyCombinationType.And, "Summary", "en", "Traces follow a request")]
    // Or takes the first property that has text.
    [InlineData(PropertyCombinationType.Or, "MetaTitle,Heading,MainBody", "sv", "Verktyg för observerbarhet")]
    public void Property_text_is_flattened_for_the_prompt(PropertyCombinationType combination, string names, string language, string expected)
    {
        var services = EditorSite.Start();

        var text = services.GetRequiredService<IPropertyTextLoader>().GetPropertyAsString(
            new ContentReference(EditorSite.ArticleId), combination, names.Split(','), language, null);

        Assert.Equal(expected, text);
    }
}

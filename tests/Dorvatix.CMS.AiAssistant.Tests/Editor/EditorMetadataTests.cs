using System.Text.Json;
using Dorvatix.CMS.AiAssistant.AiOptions;
using Dorvatix.CMS.AiAssistant.EditorDescriptors;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Infrastructure.Initialization;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Dorvatix.CMS.AiAssistant.Tones;
using EPiServer.Shell.ObjectEditing;
using EPiServer.StandIn;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Editor;

/// <summary>
/// Joins the EditorSite collection, so these tests do not run in parallel with the other tests in
/// that collection.
/// </summary>
[Collection(nameof(EditorSite))]
public class EditorMetadataTests
{
    private static ExtendedMetadata Metadata(string property) =>
        new(typeof(EditorArticlePage), typeof(EditorArticlePage).GetProperty(property)!.PropertyType, property);

    /// <summary>
    /// Inherited attributes are included, because the second argument is true.
    /// </summary>
    private static Attribute[] Attributes(string property) =>
        Attribute.GetCustomAttributes(typeof(EditorArticlePage).GetProperty(property)!, true);

    [Fact]
    public void The_initialization_module_puts_the_ai_options_on_every_content_property()
    {
        var services = EditorSite.Start();
        new InitializationModules([typeof(AiAssistantInitializationModule)]).Initialize(services);
        var metadata = Metadata(nameof(EditorArticlePage.Heading));

        // Applies, in turn, every extender that the initialization module registered for the page
        // type to the Heading metadata.
        foreach (var extender in services.GetRequiredService<MetadataHandlerRegistry>().GetMetadataExtenders(typeof(EditorArticlePage)))
        {
            extender.ModifyMetadata(metadata, Attributes(nameof(EditorArticlePage.Heading)));
        }

        var options = Assert.IsType<GetAiOptionsResponse>(metadata.EditorConfiguration["aiAssistantOptions"]);
        // For a plain string property, meta title is offered on focus and the FAQ instruction is
        // not offered at all.
        Assert.Contains(options.Instructions, x => x.Name == AiInstructions.MetaTitle && x.Availability == "ShowOnFocus");
        Assert.DoesNotContain(options.Instructions, x => x.Name == AiInstructions.Faq);
        Assert.Equal(["Professional", "Enthusiastic", "Informational"], options.OptionGroups.Single(x => x.Name == "Tone").Options.Select(x => x.Name));
    }

    [Fact]
    public void The_generator_attribute_configures_the_ai_textarea_with_its_prompt_and_sources()
    {
        EditorSite.Start();
        var metadata = Metadata(nameof(EditorArticlePage.MetaTitle));

        new AiTextAreaEditorDescriptor().ModifyMetadata(metadata, Attributes(nameof(EditorArticlePage.MetaTitle)));

        Assert.Equal("dorvatix-cms-aiassistant/NovaAITextarea", metadata.ClientEditingClass);
        // The configuration is serialized to JSON and read by its camel-case names. The two source
        // names are joined with a comma, and the combination type is sent as a number.
        var configuration = JsonSerializer.SerializeToElement(metadata.EditorConfiguration["aiAssistant"]);
        Assert.Equal(AiInstructions.MetaTitle, configuration.GetProperty("instruction").GetString());
        Assert.Equal("Heading,MainBody", configuration.GetProperty("sourcePropertyName").GetString());
        Assert.Equal((int)PropertyCombinationType.Or, configuration.GetProperty("sourcePropertyCombinationType").GetInt32());
    }

    [Theory]
    [InlineData(nameof(EditorArticlePage.Faqs), true)]
    [InlineData(nameof(EditorArticlePage.MetaTitle), false)]
    public void Only_an_ai_faq_list_gets_the_edit_faqs_action(string property, bool expected)
    {
        var metadata = Metadata(property);

        // Only the FAQ list property must come out with the action key.
        metadata.AddAiAssistantAction(null);

        Assert.Equal(expected, metadata.EditorConfiguration.ContainsKey("aiAssistantAction"));
    }

    [Fact]
    public void The_metadata_store_gives_the_faq_list_the_descriptor_its_editor_descriptor_attribute_names()
    {
        var store = ActivatorUtilities.CreateInstance<MetadataStore>(EditorSite.Start());

        var metadata = store.GetProperty(typeof(EditorArticlePage), typeof(EditorArticlePage).GetProperty(nameof(EditorArticlePage.Faqs))!);

        Assert.Equal("dorvatix-cms-aiassistant/AiAssistantCollectionEditor", metadata.ClientEditingClass);
        Assert.True(metadata.EditorConfiguration.ContainsKey("aiAssistantAction"));
    }

    /// <summary>
    /// Host tone that replaces ProfessionalTone in the hooks test; its name is what the tone
    /// options and the prompt must show.
    /// </summary>
    private sealed class WittyTone : IAiTone
    {
        public string Name => "Witty";
        public int Order => 5;
    }

    /// <summary>
    /// Host prompt whose text shows the request model's culture name and tone, so the test can see
    /// that this prompt ran and with which values.
    /// </summary>
    private sealed class TerseMetaTitlePrompt : MetaTitlePrompt
    {
        public override string BuildPromptText(AiRequestModel model) => $"Title in {model.CultureInfo.Name}, {model.Tone}.";
    }

    [Fact]
    public async Task Host_hooks_replace_and_add_prompts_tones_and_formats()
    {
        // The hooks run on the builder that AddAiAssistant returns, before the host is built.
        var services = EditorSite.Start(hooks: builder => builder
            .ReplaceTone<ProfessionalTone, WittyTone>()
            .AddFormat<ParagraphFormat>()
            .ReplacePrompt<MetaTitlePrompt, TerseMetaTitlePrompt>());

        var options = services.GetRequiredService<IAiOptionsService>().GetAiOptions().Data;
        var prompt = await services.GetRequiredService<TextSuggestionService>().GeneratePromptTextAsync(new SuggestTextRequest
        {
            ContentId = "5", SourcePropertyName = "Heading", Instruction = AiInstructions.MetaTitle,
            InstructionType = AiInstructionTypes.SuggestionFromSources, Tone = "Witty", Language = "sv"
        });

        // Witty takes Professional's first place instead of being added at the end, and adding
        // ParagraphFormat gives four formats.
        Assert.Equal(["Witty", "Enthusiastic", "Informational"], options.OptionGroups.Single(x => x.Name == "Tone").Options.Select(x => x.Name));
        Assert.Equal(4, options.OptionGroups.Single(x => x.Name == "Format").Options.Count());
        // The language "sv" reaches the prompt as the culture sv-SE.
        Assert.Contains("Title in sv-SE, Witty.", prompt);
    }
}

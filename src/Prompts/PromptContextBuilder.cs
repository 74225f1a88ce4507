/*
 * Turns an AI request into a PromptContext by copying request values into a new context. Ordered
 * event handlers can then adjust or cancel prompt generation before the Instructions section is
 * added. The handlers get a final look at the finished context, running in the same order for both
 * hooks.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

namespace Dorvatix.CMS.AiAssistant.Prompts;

public class PromptContextBuilder : IPromptContextBuilder {
    public PromptContextBuilder(IEnumerable<IPromptGenerationEventHandler> eventHandlers) {
        // Handlers are sorted by Order once, ascending, so lower values run first.
        EventHandlers = [.. eventHandlers.OrderBy(x => x.Order)];
    }

    protected List<IPromptGenerationEventHandler> EventHandlers { get; }

    public virtual PromptContext BuildPromptContext(AiRequestModel aiRequest) {
        var promptContext = CreatePromptContext(aiRequest);
        var promptGenerationEventArgs = new GeneratingPromptEventArgs(promptContext) {
            PromptTemplate = aiRequest.PromptTemplate!
        };

        // Before hooks run before any text is built, so a handler can swap the template or set
        // Cancel and change which branch below is taken.
        foreach (var eventHandler in EventHandlers)
            eventHandler.OnBeforeGeneratingPrompt(promptGenerationEventArgs);

        var promptSections = new PromptSections(aiRequest.PromptSections);

        // Custom prompts use the processed text with all leading "#" characters removed, so
        // "##Shorten this" becomes "Shorten this". Otherwise the template builds the text, unless
        // a handler cancelled or cleared it; then the context's Text is used, which stays empty
        // unless a handler set it.
        var text = aiRequest.IsCustomPrompt
            ? aiRequest.ProcessedText?.TrimStart('#') ?? string.Empty
            : promptGenerationEventArgs is { Cancel: false, PromptTemplate: not null }
                ? promptGenerationEventArgs.PromptTemplate.BuildPromptText(aiRequest)
                : promptContext.Text;

        // Order 10 places the instructions among the request sections when the renderer sorts by
        // Order. The name Instructions is one the renderer treats as an instruction section.
        promptSections.Add(new PromptSection {
            SectionName = "Instructions",
            SectionContent = text,
            Order = 10
        });

        promptContext.PromptSections = promptSections;

        var postProcessEventHandler = new GeneratedPromptEventArgs(promptContext, promptGenerationEventArgs.PromptTemplate);
        foreach (var eventHandler in EventHandlers)
            eventHandler.OnAfterGeneratedPrompt(postProcessEventHandler);

        return promptContext;
    }

    /// <summary>
    /// Text is not set here, and Content stays null for custom prompts because their processed text
    /// becomes the instructions instead.
    /// </summary>
    protected static PromptContext CreatePromptContext(AiRequestModel aiRequest) {
        return new PromptContext {
            AiServiceType = aiRequest.AiServiceType,
            OriginalText = aiRequest.OriginalText,
            Content = aiRequest.IsCustomPrompt ? null : aiRequest.ProcessedText,
            Image = aiRequest.Image,
            ImageName = aiRequest.ImageName,
            CultureInfo = aiRequest.CultureInfo,
            Tone = aiRequest.Tone,
            Format = aiRequest.Format,
            Length = aiRequest.Length,
            MaxLength = aiRequest.MaxLength,
            IsInteractive = aiRequest.IsInteractive,
            InstructionType = aiRequest.InstructionType,
            Instruction = aiRequest.Instruction,
            SourceContentData = aiRequest.SourceContentData,
            ContainerContentLink = aiRequest.ContainerContentLink,
            PropertyName = aiRequest.PropertyName,
            SourcePropertyName = aiRequest.SourcePropertyName,
            SourcePropertyCombinationType = aiRequest.SourcePropertyCombinationType
        };
    }
}

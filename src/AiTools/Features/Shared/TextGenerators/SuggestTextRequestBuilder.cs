/*
 * Turns a content issue into an AI suggestion request for one of four instruction types.
 * BuildAsync picks a builder per type; each one creates a PromptModel with the target culture,
 * lets a prompt class produce the prompt text, and fills the request with a fresh GUID request id
 * and fixed instruction labels. Alt text requests load the source image as base64 and are sent as
 * Vision requests. Meta title, meta description and translation are sent as TextGeneration
 * requests whose Content holds the text to work on.
 */
using System.Globalization;
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Microsoft.AspNetCore.Routing;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

/// <summary>
/// Holds no state beyond its injected services, so each call builds an independent request.
/// </summary>
internal class SuggestTextRequestBuilder : ISuggestTextRequestBuilder
{
    private readonly IContentIssueContentLoader _contentIssueContentLoader;
    private readonly IPropertyImageLoader _propertyImageLoader;
    private readonly ILocalizationService _localizationService;

    public SuggestTextRequestBuilder(
        IContentIssueContentLoader contentIssueContentLoader,
        IPropertyImageLoader propertyImageLoader,
        ILocalizationService localizationService)
    {
        _contentIssueContentLoader = contentIssueContentLoader;
        _propertyImageLoader = propertyImageLoader;
        _localizationService = localizationService;
    }
    
    public async Task<AiToolsSuggestTextRequest> BuildAsync(
        AiInstructionType instructionType,
        IContent ownerContent,
        ContentIssue contentIssue,
        CultureInfo targetCulture,
        string sourceTextFromMainLanguage)
    {
        // Translate is split into two guarded arms so a null or empty source text throws
        // ArgumentNullException before any prompt is built; any other instruction type throws
        // NotSupportedException with a localized message.
        var suggestRequest = instructionType switch
        {
            AiInstructionType.SuggestAltText => await BuildForAltTextAsync(ownerContent, contentIssue, targetCulture),
            AiInstructionType.SuggestMetaTitle => BuildForMetaTitle(ownerContent, contentIssue, targetCulture),
            AiInstructionType.SuggestMetaDescription => BuildForMetaDescription(ownerContent, contentIssue, targetCulture),
            AiInstructionType.Translate when !string.IsNullOrEmpty(sourceTextFromMainLanguage) => BuildForTranslation(targetCulture, sourceTextFromMainLanguage),
            AiInstructionType.Translate when string.IsNullOrEmpty(sourceTextFromMainLanguage) => throw new ArgumentNullException(nameof(sourceTextFromMainLanguage), "Source text must be not null or empty for translation."),

            _ => throw new NotSupportedException(_localizationService.Translate(() => LocalizationResources.TextGenerator.InstructionTypeNotSupported))
        };
        
        return suggestRequest;
    }

    /// <summary>
    /// Resolves the image from the issue's source property, preferring a URL over a content
    /// reference, and throws InvalidOperationException if neither exists or the loader reports an
    /// error.
    /// </summary>
    private async Task<AiToolsSuggestTextRequest> BuildForAltTextAsync(
        IContent content,
        ContentIssue entity,
        CultureInfo targetCulture)
    {
        var sourcePropertyContentLinkOrUrl = _contentIssueContentLoader.GetSourcePropertyContentLinkOrUrl(content, entity);
        // The cast to object lets ?? choose between a string and a ContentReference;
        // imageIdentifier is null only when both are null.
        var imageIdentifier = sourcePropertyContentLinkOrUrl.Url ?? (object)sourcePropertyContentLinkOrUrl.ContentReference;

        if (imageIdentifier == null)
            throw new InvalidOperationException(_localizationService.Translate(() => LocalizationResources.TextGenerator.InvalidImage));

        var imageLoaderResult = await _propertyImageLoader.GetImageAsBase64Async(imageIdentifier);
        // Any non-empty loader error message stops the build and becomes the exception message.
        if (!string.IsNullOrEmpty(imageLoaderResult.ErrorMessage))
        {
            throw new InvalidOperationException(imageLoaderResult.ErrorMessage);
        }
        
        var promptModel = new PromptModel
        {
            CultureInfo = targetCulture
        };
        
        var prompt = new AltTextPrompt();
        string preparedTextForPrompt = prompt.BuildPromptText(promptModel);
        
        // Content stays unset for Vision requests, and ImageName is left out of JSON by its
        // JsonIgnore attribute.
        return new AiToolsSuggestTextRequest
        {
            AiServiceType = AiServiceType.Vision,
            RequestId = Guid.NewGuid().ToString(),
            Text = preparedTextForPrompt,
            Image = imageLoaderResult.EmbeddedBase64,
            InstructionType = "AiSuggestionFromImages",
            Instruction = "Alt Text",
            ImageName = imageLoaderResult.ImageName
        };
    }

    /// <summary>
    /// The main-language text becomes Content as it is; only the prompt text depends on the target
    /// culture.
    /// </summary>
    private AiToolsSuggestTextRequest BuildForTranslation(
        CultureInfo targetCulture,
        string content)
    {
        var promptModel = new PromptModel
        {
            CultureInfo = targetCulture
        };
        
        var prompt = new TranslatePrompt();
        string dataForRequestToAi = prompt.BuildPromptText(promptModel);
        
        return new AiToolsSuggestTextRequest
        {
            AiServiceType = AiServiceType.TextGeneration,
            RequestId = Guid.NewGuid().ToString(),
            Text = dataForRequestToAi,
            Content = content,
            InstructionType = "AiTranslation",
            Instruction = "Translate" 
        };
    }
    
    /// <summary>
    /// Meta title and meta description builders differ only in prompt class and Instruction label;
    /// both read the source text from the issue's owner content.
    /// </summary>
    private AiToolsSuggestTextRequest BuildForMetaTitle(
        IContent ownerContent,
        ContentIssue entity,
        CultureInfo targetCulture)
    {
        var promptModel = new PromptModel
        {
            CultureInfo = targetCulture
        };
        
        var prompt = new MetaTitlePrompt();
        string preparedTextForPrompt = prompt.BuildPromptText(promptModel);
        
        // The loader's result goes into Content unchanged, with no empty check here, unlike
        // translation.
        var sourceText = _contentIssueContentLoader.GetSourceText(entity, ownerContent);

        return new AiToolsSuggestTextRequest
        {
            AiServiceType = AiServiceType.TextGeneration,
            RequestId = Guid.NewGuid().ToString(),
            Text = preparedTextForPrompt,
            Content = sourceText,
            InstructionType = "AiSuggestionFromSources",
            Instruction = "Meta Title"
        };
    }

    /// <summary>
    /// Same shape as BuildForMetaTitle, using MetaDescriptionPrompt.
    /// </summary>
    private AiToolsSuggestTextRequest BuildForMetaDescription(
        IContent ownerContent,
        ContentIssue entity,
        CultureInfo targetCulture)
    {
        var promptModel = new PromptModel
        {
            CultureInfo = targetCulture
        };
        
        var prompt = new MetaDescriptionPrompt();
        string preparedTextForPrompt = prompt.BuildPromptText(promptModel);
        
        var sourceText = _contentIssueContentLoader.GetSourceText(entity, ownerContent);

        return new AiToolsSuggestTextRequest
        {
            AiServiceType = AiServiceType.TextGeneration,
            RequestId = Guid.NewGuid().ToString(),
            Text = preparedTextForPrompt,
            Content = sourceText,
            InstructionType = "AiSuggestionFromSources",
            Instruction = "Meta Description"
        };
    }
}

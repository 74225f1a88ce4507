/*
 * Turns a content issue into an AiRequestModel for the AI text service. BuildAiRequestModelAsync
 * picks one of three builders by instruction type: image alt text, translation, or a source-text
 * instruction (meta title, meta description, FAQ or keyword). Each builder looks up the prompt
 * template whose Instruction string matches, loads the source data and assembles ordered prompt
 * sections. The sections start with any additional contexts stored for that instruction and target
 * language. FAQ requests can add sections carrying existing or to-be-translated FAQs as JSON,
 * chosen by values in AdditionalParameters.
 */
using System.Globalization;
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

internal class AiToolsAiRequestModelBuilder : IAiToolsAiRequestModelBuilder
{
private readonly IContentIssueContentLoader _contentIssueContentLoader;
private readonly IPropertyImageLoader _propertyImageLoader;
private readonly IPropertyLoader _propertyLoader;
private readonly ILocalizationService _localizationService;
/// <summary>
/// All registered prompts, searched by their Instruction string each time a request is built.
/// </summary>
private readonly IEnumerable<IAiPrompt> _promptTemplates;
private readonly IAdditionalContextLoader _additionalContextLoader;
private readonly FaqModelConverterResolver _faqModelConverterResolver;

public AiToolsAiRequestModelBuilder(IContentIssueContentLoader contentIssueContentLoader, IPropertyImageLoader propertyImageLoader, IPropertyLoader propertyLoader, ILocalizationService localizationService, IEnumerable<IAiPrompt> promptTemplates, IAdditionalContextLoader additionalContextLoader, FaqModelConverterResolver faqModelConverterResolver)
{
_contentIssueContentLoader = contentIssueContentLoader;
_propertyImageLoader = propertyImageLoader;
_propertyLoader = propertyLoader;
_localizationService = localizationService;
_promptTemplates = promptTemplates;
_additionalContextLoader = additionalContextLoader;
_faqModelConverterResolver = faqModelConverterResolver;
}

/// <summary>
/// Dispatches on instruction type. sourceTextFromMainLanguage is read only for Translate, where
/// null or empty text throws ArgumentNullException before anything is loaded. additionalParameters
/// reaches only the source-text builder, and any other instruction type throws
/// NotSupportedException with a localized message.
/// </summary>
public async Task<AiRequestModel> BuildAiRequestModelAsync(AiInstructionType instructionType, IContent ownerContent, ContentIssue contentIssue, CultureInfo targetCulture, string sourceTextFromMainLanguage, AdditionalParameters additionalParameters, bool isInteractive = false)
{
return instructionType switch
{
AiInstructionType.SuggestAltText => await BuildForAltTextAsync(ownerContent, contentIssue, targetCulture, isInteractive),
AiInstructionType.SuggestMetaTitle => await BuildForInstructionsAsync(ownerContent, contentIssue, targetCulture, "Meta Title", isInteractive, additionalParameters),
AiInstructionType.SuggestMetaDescription => await BuildForInstructionsAsync(ownerContent, contentIssue, targetCulture, "Meta Description", isInteractive, additionalParameters),
AiInstructionType.SuggestFaqs => await BuildForInstructionsAsync(ownerContent, contentIssue, targetCulture, "FAQ", isInteractive, additionalParameters),
AiInstructionType.SuggestKeywords => await BuildForInstructionsAsync(ownerContent, contentIssue, targetCulture, "Keyword", isInteractive, additionalParameters),
AiInstructionType.Translate when string.IsNullOrEmpty(sourceTextFromMainLanguage) => throw new ArgumentNullException(nameof(sourceTextFromMainLanguage), "Source text must be not null or empty for translation."),
AiInstructionType.Translate => await BuildForTranslationAsync(ownerContent, contentIssue, targetCulture, sourceTextFromMainLanguage, isInteractive),
_ => throw new NotSupportedException(_localizationService.Translate(() => LocalizationResources.TextGenerator.InstructionTypeNotSupported)),
};
}

/// <summary>
/// Returns the first injected prompt whose Instruction equals the given string exactly (ordinal,
/// case-sensitive), so with duplicate registrations the earliest in the enumeration wins. No match
/// throws NotSupportedException.
/// </summary>
private IAiPrompt GetPromptTemplate(string instruction)
{
return _promptTemplates.FirstOrDefault(x => x.Instruction == instruction) ?? throw new NotSupportedException(_localizationService.Translate(() => LocalizationResources.TextSuggestion.InstructionNotSupported));
}

/// <summary>
/// Builds an image request. The source property must resolve to a content reference or a URL, with
/// the reference preferred when both exist; otherwise, or when the image loader reports an error
/// message, it throws InvalidOperationException. The only prompt section is the additional context,
/// when any exists.
/// </summary>
private async Task<AiRequestModel> BuildForAltTextAsync(IContent ownerContent, ContentIssue contentIssue, CultureInfo targetCulture, bool isInteractive)
{
var promptTemplate = GetPromptTemplate("Alt Text");
var sourceContentLink = _contentIssueContentLoader.GetSourcePropertyContentLinkOrUrl(ownerContent, contentIssue);
var sourceContent = sourceContentLink.ContentReference ?? (object?)sourceContentLink.Url;

if (sourceContent == null)
{
throw new InvalidOperationException(_localizationService.Translate(() => LocalizationResources.TextGenerator.InvalidImage));
}

var imageResult = await _propertyImageLoader.GetImageAsBase64Async(sourceContent);

if (!string.IsNullOrEmpty(imageResult.ErrorMessage))
{
throw new InvalidOperationException(imageResult.ErrorMessage);
}
var additionalContexts = await GetAdditionalContextsByAiInstructionAsync("Alt Text", targetCulture.Name);
var additionalContextPromptSection = CreatePromptSectionFromAdditionalContexts(additionalContexts);

var aiRequestModel = new AiRequestModel(promptTemplate)
{
CultureInfo = targetCulture,
Instruction = "Alt Text",
InstructionType = "AiSuggestionFromImages",
PropertyName = contentIssue.TargetPropertyName,
ContainerContentLink = contentIssue.GetOwnerContentReference(),
SourceContentData = sourceContent,
SourcePropertyName = contentIssue.SourcePropertyName,
SourcePropertyCombinationType = (PropertyCombinationType)contentIssue.SourcePropertyCombinationType,
Image = imageResult.EmbeddedBase64 ?? string.Empty,
ImageName = imageResult.ImageName,
IsInteractive = isInteractive,
PromptSections = additionalContextPromptSection == null ? [] : [additionalContextPromptSection],
};

return aiRequestModel;
}

/// <summary>
/// Builds a translation request. Unlike the alt text builder it prefers the URL over the content
/// reference, and when both are absent no image is loaded and Image stays empty.
/// </summary>
private async Task<AiRequestModel> BuildForTranslationAsync(IContent content, ContentIssue contentIssue, CultureInfo targetCulture, string sourceTextFromMainLanguage, bool isInteractive)
{
var promptTemplate = GetPromptTemplate("Translate");
var sourceContentLink = _contentIssueContentLoader.GetSourcePropertyContentLinkOrUrl(content, contentIssue);
var sourceContent = sourceContentLink.Url ?? (object?)sourceContentLink.ContentReference;
var imageResult = sourceContent != null ? await _propertyImageLoader.GetImageAsBase64Async(sourceContent) : null;

var additionalContexts = await GetAdditionalContextsByAiInstructionAsync("Translate", targetCulture.Name);
var additionalContextPromptSection = CreatePromptSectionFromAdditionalContexts(additionalContexts);
// Starting from the additional context section, when there is one, places it ahead of the main
// content in the list.
var promptSections = additionalContextPromptSection == null ? new PromptSections() : [additionalContextPromptSection];

// Empty text was already rejected by the caller, so this check only skips whitespace-only text.
// Such text still goes into ProcessedText but gets no Content section.
if (!string.IsNullOrWhiteSpace(sourceTextFromMainLanguage))
{
promptSections.Add(new PromptSection
{
Order = PromptSection.MainContentOrder,
IsMainContent = true,
SectionName = PromptSection.MainContentSectionName,
SectionContent = sourceTextFromMainLanguage,
});
}

var aiRequestModel = new AiRequestModel(promptTemplate)
{
CultureInfo = targetCulture,
ProcessedText = sourceTextFromMainLanguage,
InstructionType = "AiTranslation",
Instruction = "Translate",
PropertyName = contentIssue.TargetPropertyName,
ContainerContentLink = contentIssue.GetOwnerContentReference(),
SourceContentData = sourceContent!,
SourcePropertyName = contentIssue.SourcePropertyName,
SourcePropertyCombinationType = (PropertyCombinationType)contentIssue.SourcePropertyCombinationType,
Image = imageResult?.EmbeddedBase64 ?? string.Empty,
ImageName = imageResult?.ImageName,
IsInteractive = isInteractive,
PromptSections = promptSections,
};
return aiRequestModel;
}

/// <summary>
/// Yields a prompt type only for the FAQ instruction, and only when the parameter holds a
/// FaqGenerationPromptType value. A missing key or a value of another type gives null, so the
/// request is built as a plain source-text one.
/// </summary>
private FaqGenerationPromptType? GetFaqGenerationPromptType(string aiInstruction, AdditionalParameters additionalParameters)
{
return aiInstruction == "FAQ" && additionalParameters.TryGetValue("FaqGenerationPromptType", out var promptType) && promptType is FaqGenerationPromptType faqGenerationPromptType ? faqGenerationPromptType : null;
}

/// <summary>
/// Builds requests for the meta title, meta description, FAQ and keyword instructions from the
/// source property's text. Sections are appended in a fixed order: additional context, then main
/// content, then FAQ sections.
/// </summary>
private async Task<AiRequestModel> BuildForInstructionsAsync(IContent ownerContent, ContentIssue contentIssue, CultureInfo targetCulture, string aiInstruction, bool isInteractive, AdditionalParameters additionalParameters)
{
var promptTemplate = GetPromptTemplate(aiInstruction);
var sourceData = _propertyLoader.GetSourceData(ownerContent, contentIssue.SourcePropertyName)!;
var processedText = await _contentIssueContentLoader.GetSourceTextAsync(contentIssue, ownerContent);
var sections = new PromptSections();

var additionalContexts = await GetAdditionalContextsByAiInstructionAsync(aiInstruction, targetCulture.Name);
var additionalContextPromptSection = CreatePromptSectionFromAdditionalContexts(additionalContexts);

if (additionalContextPromptSection != null)
{
sections.Add(additionalContextPromptSection);
}

var faqGenerationPromptType = GetFaqGenerationPromptType(aiInstruction, additionalParameters);

// A FAQ translation leaves out the page content and relies on the FAQ sections instead. Null
// (non-FAQ instructions) and every other prompt type include the content, even when processedText
// is empty.
if (faqGenerationPromptType != FaqGenerationPromptType.Translate)
{
sections.Add(new PromptSection
{
IsMainContent = true,
Order = PromptSection.MainContentOrder,
SectionName = PromptSection.MainContentSectionName,
SectionContent = processedText,
});
}

if (faqGenerationPromptType.HasValue)
{
// CreateFaqSection is an iterator, so converter resolution and the parameter checks run here,
// while AddRange enumerates it.
var faqSections = CreateFaqSection(contentIssue, additionalParameters, faqGenerationPromptType.Value);
sections.AddRange(faqSections);
}

var aiRequestModel = new AiRequestModel(promptTemplate)
{
CultureInfo = targetCulture,
ProcessedText = processedText,
InstructionType = "AiSuggestionFromSources",
Instruction = aiInstruction,
PropertyName = contentIssue.TargetPropertyName,
ContainerContentLink = contentIssue.GetOwnerContentReference(),
SourceContentData = sourceData,
SourcePropertyName = contentIssue.SourcePropertyName,
SourcePropertyCombinationType = (PropertyCombinationType)contentIssue.SourcePropertyCombinationType,
IsInteractive = isInteractive,
PromptSections = sections,
AdditionalParameters = additionalParameters,
};

return aiRequestModel;
}

/// <summary>
/// Yields FAQ sections by prompt type. None, or no resolved converters, gives nothing;
/// RegenerateAll sends CurrentFaqs; Translate sends CurrentFaqs and then SourceFaqs; every other
/// type sends the single CurrentFaq. A missing key or a value of the wrong type ends the sequence
/// without an error.
/// </summary>
private IEnumerable<PromptSection> CreateFaqSection(ContentIssue sourceContentIssue, AdditionalParameters additionalParameters, FaqGenerationPromptType faqGenerationPromptType)
{
if (faqGenerationPromptType == FaqGenerationPromptType.None)
{
yield break;
}

var converters = _faqModelConverterResolver.ResolveAll(sourceContentIssue);

// With no converter for this content issue, no FAQ sections are sent at all.
if (converters.Count == 0)
{
yield break;
}

switch (faqGenerationPromptType)
{
case FaqGenerationPromptType.RegenerateAll:
if (!additionalParameters.TryGetValue("CurrentFaqs", out var currentFaqsValue) || currentFaqsValue is not IEnumerable<FaqModel> faqs)
{
yield break;
}

// An empty CurrentFaqs list adds no section rather than an empty JSON array.
if (faqs.Any())
{
yield return CreateExistingFaqsPromptSection(faqs);
}
break;
case FaqGenerationPromptType.Translate:
if (!additionalParameters.TryGetValue("CurrentFaqs", out var existingFaqsValue) || existingFaqsValue is not IEnumerable<FaqModel> existingFaqs)
{
yield break;
}

if (existingFaqs.Any())
{
yield return CreateExistingFaqsPromptSection(existingFaqs);
}

// The existing-FAQs section has already been yielded, so missing or empty SourceFaqs still leaves
// it in the request.
if (!additionalParameters.TryGetValue("SourceFaqs", out var sourceFaqValue) || sourceFaqValue is not IEnumerable<FaqModel> sourceFaqs || !sourceFaqs.Any())
{
yield break;
}

// Source FAQs are given new ids, so the entries to translate carry ids other than the source ones.
yield return CreateTranslationFaqPromptSection(sourceFaqs);
break;
default:
if (!additionalParameters.TryGetValue("CurrentFaq", out var faqValue) || faqValue is not FaqModel faq)
{
yield break;
}

yield return CreateExistingFaqPromptSection(faq);
break;
}
}

/// <summary>
/// Serializes the FAQs as one JSON array of id, question and answer objects.
/// </summary>
private static PromptSection CreateExistingFaqsPromptSection(IEnumerable<FaqModel> faqs)
{
var faqsJson = UnifiedJsonSerializer.Serialize(faqs.Select(x => ToAiFaqModel(x)));

return new PromptSection
{
Order = PromptSection.ExistingFaqsOrder,
SectionName = PromptSection.ExistingFaqsSectionName,
SectionContent = faqsJson,
};
}

private static PromptSection CreateTranslationFaqPromptSection(IEnumerable<FaqModel> faqs)
{
var faqsJson = UnifiedJsonSerializer.Serialize(faqs.Select(x => ToAiFaqModel(x, generateNewId: true)));

return new PromptSection
{
Order = PromptSection.TranslateFaqsOrder,
SectionName = PromptSection.TranslateFaqsSectionName,
SectionContent = faqsJson,
};
}

/// <summary>
/// Used for every prompt type other than None, RegenerateAll and Translate, with a single FAQ
/// serialized as one JSON object.
/// </summary>
private static PromptSection CreateExistingFaqPromptSection(FaqModel faq)
{
var faqJson = UnifiedJsonSerializer.Serialize(ToAiFaqModel(faq));

return new PromptSection
{
Order = PromptSection.ExistingFaqOrder,
SectionName = PromptSection.ExistingFaqSectionName,
SectionContent = faqJson,
};
}

/// <summary>
/// Loads the stored contexts for an instruction and a culture name, sorts them by ascending
/// SortOrder and keeps only their text. OrderBy is stable, so equal SortOrder values keep the
/// loader's order.
/// </summary>
private async Task<IEnumerable<string>> GetAdditionalContextsByAiInstructionAsync(string aiInstruction, string language) => (await _additionalContextLoader.GetByAiInstructionAsync(aiInstruction, language)).OrderBy(x => x.SortOrder).Select(x => x.Content);

/// <summary>
/// Joins all contexts into one section separated by newlines; for example, contexts "B" with
/// SortOrder 2 and "A" with SortOrder 1 become "A\nB". No contexts yields null, so callers add no
/// section.
/// </summary>
private PromptSection? CreatePromptSectionFromAdditionalContexts(IEnumerable<string> additionalContexts)
{
if (!additionalContexts.Any())
{
return null;
}

return new PromptSection
{
Order = PromptSection.AdditionalContextOrder,
SectionName = PromptSection.AdditionalContextSectionName,
SectionContent = string.Join("\n", additionalContexts),
};
}

/// <summary>
/// Copies only the id, question and answer, so the JSON sent to the service carries just these
/// fields. generateNewId replaces the id with a fresh Guid.
/// </summary>
private static AiFaqModel ToAiFaqModel(FaqModel faqModel, bool generateNewId = false)
{
var model = new AiFaqModel
{
Id = generateNewId ? Guid.NewGuid() : faqModel.Id,
Question = faqModel.Question,
Answer = faqModel.Answer,
};

return model;
}

private class AiFaqModel
{
public Guid Id { get; set; }
public string Question { get; set; } = string.Empty;
public string Answer { get; set; } = string.Empty;
}
}

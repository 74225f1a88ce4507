/*
 * Turns a text-suggestion request into an AiRequestModel. It resolves the prompt template by
 * instruction and loads the additional contexts. For vision templates it can read an image, and it
 * always runs the token parsers over the request text. Custom prompts return early with only that
 * processed text. In other cases, blank text is filled from rendered page text or property text,
 * then wrapped in prompt sections along with caller-supplied sections and the joined additional
 * contexts. ProcessSourcePropertyName rewrites the request before any loading, so image and
 * property reads see the prefixed property paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.ContentLoaders;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Formats;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Lengths;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.Tokens;
using Dorvatix.CMS.AiAssistant.Tones;
using EPiServer.Security;
using Microsoft.AspNetCore.Http;
using Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Pages;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions
{
    /// <summary>
    /// Builds an <see cref="AiRequestModel"/> from a <see cref="SuggestTextRequest"/> via the prompt-template pipeline, including token
    /// replacement, property/page text loading, and additional context resolution.
    /// </summary>
    public class AiRequestModelBuilder
    {
        /// <summary>
        /// AdditionalData key whose value is appended to the prompt sections only when it is an
        /// IEnumerable&lt;PromptSection&gt;; a value of any other type is ignored.
        /// </summary>
        public const string AdditionalPromptSectionsKey = "AdditionalPromptSections";
        /// <summary>
        /// AdditionalData key for a string that replaces the default "Content" name of the main
        /// section, unless it is blank.
        /// </summary>
        public const string AlternateMainContentSectionNameKey = "AlternateMainContentSectionName";
        private readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// All registered parsers run, in ascending Order; OrderBy is stable, so parsers with equal
        /// Order keep their injected sequence.
        /// </summary>
        private readonly IEnumerable<ITokenParser> tokenParsers;
        private readonly IPropertyTextLoader propertyTextLoader;
        /// <summary>
        /// Tones, formats and lengths are matched by exact Name, and the first match wins.
        /// </summary>
        private readonly IEnumerable<IAiTone> tones;
        private readonly IEnumerable<IAiFormat> formats;
        private readonly IEnumerable<IAiLength> lengths;
        private readonly IEnumerable<IAiPrompt> promptTemplates;
        private readonly IPropertyImageLoader propertyImageLoader;
        private readonly ILocalizationService localizationService;
        private readonly IAdditionalContextLoader additionalContextLoader;
        private readonly OptimizelyUrlHelper urlHelper;
        private readonly LanguageSelectorResolver languageSelectorResolver;
        private readonly ICommonDraftContentResolver commonDraftContentResolver;
        private readonly PageHtmlRetriever pageHtmlRetriever;

        public AiRequestModelBuilder(
            IHttpContextAccessor httpContextAccessor,
            IEnumerable<ITokenParser> tokenParsers,
            IPropertyTextLoader propertyTextLoader,
            IEnumerable<IAiTone> tones,
            IEnumerable<IAiFormat> formats,
            IEnumerable<IAiLength> lengths,
            IEnumerable<IAiPrompt> promptTemplates,
            IPropertyImageLoader propertyImageLoader,
            ILocalizationService localizationService,
            IAdditionalContextLoader additionalContextLoader,
            OptimizelyUrlHelper urlHelper,
            LanguageSelectorResolver languageSelectorResolver,
            ICommonDraftContentResolver commonDraftContentResolver,
            PageHtmlRetriever pageHtmlRetriever)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.tokenParsers = tokenParsers;
            this.propertyTextLoader = propertyTextLoader;
            this.tones = tones;
            this.formats = formats;
            this.lengths = lengths;
            this.promptTemplates = promptTemplates;
            this.propertyImageLoader = propertyImageLoader;
            this.localizationService = localizationService;
            this.additionalContextLoader = additionalContextLoader;
            this.urlHelper = urlHelper;
            this.languageSelectorResolver = languageSelectorResolver;
            this.commonDraftContentResolver = commonDraftContentResolver;
            this.pageHtmlRetriever = pageHtmlRetriever;
        }
        /// <summary>
        /// The template lookup throws NotSupportedException for an unknown instruction before the
        /// request is changed. ProcessSourcePropertyName must run before image loading and
        /// PopulateContentAsync, because both read SourcePropertyName. When validateSourceContent
        /// is false, vision templates skip image loading and blank source text does not throw.
        /// </summary>
        public virtual async Task<AiRequestModel> BuildAiRequestModelAsync(SuggestTextRequest request, bool validateSourceContent = true)
        {
            var contexts = await additionalContextLoader.GetByAiInstructionAsync(request.Instruction, request.Language);
            var promptTemplate = GetPromptTemplate(request.Instruction);

            ProcessSourcePropertyName(request);
            string image = null;
            string imageName = null;
            object sourceContentData = null;

            // The image is loaded only here; without it, SourceContentData falls back to the
            // request's content reference.
            if (validateSourceContent && promptTemplate.AiServiceType == AiServiceType.Vision)
            {
                var propertyImageLoaderResult = await GetImageAsStringAsync(request);
                image = propertyImageLoaderResult.EmbeddedBase64;
                imageName = propertyImageLoaderResult.ImageName;
                sourceContentData = propertyImageLoaderResult.SourceContentLink;
            }

            // Placeholders are replaced for custom prompts too; null or empty Text yields an empty
            // string.
            var processedText = ReplacePlaceholders(request);

            // Custom prompts skip content population, prompt sections and AdditionalParameters, so
            // their ProcessedText can stay empty.
            if (request.IsCustomPrompt())
            {
                return new AiRequestModel(promptTemplate)
                {
                    OriginalText = request.Text,
                    ProcessedText = processedText,
                    Image = image,
                    ImageName = imageName,
                    CultureInfo = CultureHelpers.GetCultureInfo(request.Language),
                    Tone = GetTone(request),
                    Format = GetFormat(request),
                    Length = GetLength(request),
                    MaxLength = request.MaxLength,
                    IsCustomPrompt = true,
                    IsInteractive = request.IsInteractive,
                    InstructionType = request.InstructionType,
                    Instruction = request.Instruction,
                    PropertyName = request.PropertyName,
                    ContainerContentLink = request.GetContentReference(),
                    SourceContentData = sourceContentData ?? request.GetContentReference(),
                    SourcePropertyName = request.SourcePropertyName,
                    SourcePropertyCombinationType = request.SourcePropertyCombinationType
                };
            }

            /// FAQ translator gadget provides content in the prompt itself, it is not resolved by token parsers, so we need to bypass that logic.
            var isFaqTranslation = IsFaqTranslation(request);
            // Page or property text is fetched only when the token-processed text is blank and the
            // template is not a vision one; an FAQ translation keeps its Text even when it is
            // empty.
            if (!isFaqTranslation && string.IsNullOrWhiteSpace(processedText) &&
                promptTemplate.AiServiceType != AiServiceType.Vision)
            {
                processedText = await PopulateContentAsync(request);

                // Throws only in validating mode; otherwise an empty string becomes the main
                // section content.
                if (validateSourceContent && string.IsNullOrWhiteSpace(processedText))
                {
                    throw new ValidationException(localizationService.Translate(
                        () => LocalizationResources.TextSuggestion.EnsureSourceContentIsNotEmpty));
                }
            }

            var promptSections = new PromptSections();
            // For FAQ translation no main section is added, so ProcessedText reaches the model
            // only through its property.
            if (!isFaqTranslation)
            {
                // Fixed Order of 20, while caller-supplied sections keep whatever Order values
                // they carry.
                promptSections.Add(new PromptSection
                {
                    IsMainContent = true,
                    SectionName = GetMainContentSectionName(request),
                    SectionContent = processedText,
                    Order = 20
                });
            }

            var additionalPromptSections = GetAdditionalPromptSections(request);
            promptSections.AddRange(additionalPromptSections);

            // All context contents are merged into one section, which is null when there are no
            // contexts.
            var additionalContextsSection = CreatePromptSectionFromAdditionalContexts(contexts.Select(x => x.Content));
            if (additionalContextsSection != null)
            {
                promptSections.Add(additionalContextsSection);
            }

            // AdditionalParameters copies AdditionalData only for the Keyword and FAQ
            // instructions; every other request gets an empty instance.
            return new AiRequestModel(promptTemplate)
            {
                OriginalText = request.Text,
                ProcessedText = processedText,
                Image = image,
                ImageName = imageName,
                CultureInfo = CultureHelpers.GetCultureInfo(request.Language),
                Tone = GetTone(request),
                Format = GetFormat(request),
                Length = GetLength(request),
                MaxLength = request.MaxLength,
                IsCustomPrompt = false,
                IsInteractive = request.IsInteractive,
                InstructionType = request.InstructionType,
                Instruction = request.Instruction,
                PropertyName = request.PropertyName,
                ContainerContentLink = request.GetContentReference(),
                SourceContentData = sourceContentData ?? request.GetContentReference(),
                SourcePropertyName = request.SourcePropertyName,
                SourcePropertyCombinationType = request.SourcePropertyCombinationType,
                PromptSections = promptSections,
                AdditionalParameters = request?.AdditionalData != null && UsesAdditionalParameters(request)
                    ? new AdditionalParameters(request.AdditionalData)
                    : new AdditionalParameters()
            };
        }

        /// <summary>
        /// Returns an empty sequence when AdditionalData is null, when the key is missing, or when
        /// the value has the wrong type.
        /// </summary>
        private IEnumerable<PromptSection> GetAdditionalPromptSections(SuggestTextRequest request)
        {
            if (request.AdditionalData == null)
                return Array.Empty<PromptSection>();

            return request.AdditionalData.TryGetValue(AdditionalPromptSectionsKey, out var value)
                ? value as IEnumerable<PromptSection> ?? Array.Empty<PromptSection>()
                : Array.Empty<PromptSection>();
        }

        /// <summary>
        /// Both comparisons are ordinal and case-sensitive, since string == is ordinal, so
        /// "keyword" does not match.
        /// </summary>
        private static bool UsesAdditionalParameters(SuggestTextRequest request)
        {
            return request.Instruction == "Keyword" || string.Equals(request.Instruction, "FAQ", StringComparison.Ordinal);
        }

        /// <summary>
        /// True for any FAQ request that carries a FaqGenerationPromptType value, whatever its
        /// mode; IsFaqTranslation is the narrower Translate-only check. The "?. == true" form makes
        /// null AdditionalData yield false.
        /// </summary>
        private static bool IsFaqGadgetRequest(SuggestTextRequest request)
        {
            return string.Equals(request.Instruction, "FAQ", StringComparison.Ordinal)
                   && request.AdditionalData?.TryGetValue("FaqGenerationPromptType", out var value) == true
                   && value is FaqGenerationPromptType;
        }

        /// <summary>
        /// When running in <see cref="FaqGenerationPromptType.Translate"/> mode, the FAQ gadget sends the source FAQ content
        /// through <see cref="SuggestTextRequest.Text"/>, so the content population must be bypassed to avoid resolving
        /// the host page's HTML content as the source content.
        /// </summary>
        private static bool IsFaqTranslation(SuggestTextRequest request)
        {
            return string.Equals(request.Instruction, "FAQ", StringComparison.Ordinal)
                   && request.AdditionalData?.TryGetValue("FaqGenerationPromptType", out var value) == true
                   && value is FaqGenerationPromptType type
                   && type == FaqGenerationPromptType.Translate;
        }

        /// <summary>
        /// Example: {AlternateMainContentSectionName: "Article"} gives "Article", while "  ", a
        /// non-string value or a missing key gives "Content".
        /// </summary>
        private string GetMainContentSectionName(SuggestTextRequest request)
        {
            if (request.AdditionalData == null)
                return "Content";

            var sectionNameOverride = request.AdditionalData.TryGetValue(AlternateMainContentSectionNameKey, out var value)
                ? value as string
                : null;
            return !string.IsNullOrWhiteSpace(sectionNameOverride) ? sectionNameOverride : "Content";
        }

        /// <summary>
        /// Takes Order 0 and joins contents with newlines, so ["A", "B"] becomes "A\nB".
        /// </summary>
        private PromptSection CreatePromptSectionFromAdditionalContexts(IEnumerable<string> additionalContexts)
        {
            if (!additionalContexts.Any())
                return null;

            return new PromptSection
            {
                Order = 0,
                SectionName = "Additional Context",
                SectionContent = string.Join("\n", additionalContexts)
            };
        }

        /// <summary>
        /// The instruction is matched exactly and case-sensitively, and the first template wins if
        /// several match. With no match, it throws NotSupportedException with a localized message.
        /// </summary>
        private IAiPrompt GetPromptTemplate(string instruction)
        {
            return promptTemplates.FirstOrDefault(x => x.Instruction == instruction) ??
                   throw new NotSupportedException(
                       localizationService.Translate(() => LocalizationResources.TextSuggestion.InstructionNotSupported));
        }

        /// <summary>
        /// Override point for building the text sent to the model from Text.
        /// </summary>
        protected virtual string ReplacePlaceholders(SuggestTextRequest request)
        {
            var processedText = request.Text;
            if (string.IsNullOrEmpty(processedText))
                return string.Empty;

            // Tags are stripped first, so tokens are searched in plain text.
            if (request.IsHtml)
            {
                processedText = StringHelpers.RemoveHtmlTags(processedText);
            }

            // The query is lazy and the lambda captures the variable processedText. Each parser's
            // Parse therefore runs only after the earlier parsers' replacements have been applied,
            // so it sees the updated text.
            var replacements = tokenParsers.OrderBy(x => x.Order)
                .SelectMany(x => x.Parse(processedText, request.GetContentReference(), request.Language,
                    request.AdditionalData));
            foreach (var (token, replacement) in replacements)
            {
                // Replace swaps every occurrence of the token, and a later pair can act on text
                // that an earlier replacement produced.
                processedText = processedText.Replace(token, replacement);
            }

            return processedText.Trim();
        }

        /// <summary>
        /// Returns an empty string when there is no ContentId. With no SourcePropertyName and
        /// PageData content, it returns the rendered page text. In every other case it asks the
        /// property text loader.
        /// </summary>
        protected virtual async Task<string> PopulateContentAsync(SuggestTextRequest request)
        {
            if (string.IsNullOrEmpty(request.ContentId))
            {
                return string.Empty;
            }

            var contentReference = request.GetContentReference();

            if (string.IsNullOrEmpty(request.SourcePropertyName))
            {
                var languageSelector = languageSelectorResolver.GetLanguageSelector(request.Language);
                var commonDraftContent = commonDraftContentResolver.GetCommonDraftContent(contentReference, languageSelector);
                // Content that is not a page falls through to the property loader with an empty
                // name list.
                if (commonDraftContent is PageData pageData)
                {
                    var isPublished = pageData.Status == VersionStatus.Published;
                    var url = isPublished ? urlHelper.GetPublicUrl(contentReference, request.Language) : urlHelper.GetPreviewUrl(contentReference, request.Language);

                    // A published page is read from its public URL; a draft is read from its
                    // preview URL, which is given the current HTTP request if there is one.
                    if (isPublished)
                    {
                        var (_, pageText) = await pageHtmlRetriever.GetPageTextAsync(url, false);
                        return pageText ?? string.Empty;
                    }

                    var (_, pageTextPreview) =
                        await pageHtmlRetriever.GetPageTextAsync(url, true, httpContextAccessor.HttpContext?.Request);
                    return pageTextPreview ?? string.Empty;
                }
            }

            // Splits on commas and drops empty entries without trimming: "Title,,Body" becomes
            // ["Title", "Body"], but "Title, Body" keeps " Body". Null becomes an empty list.
            var propertyNames = request.SourcePropertyName?.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            return propertyTextLoader.GetPropertyAsString(
                contentReference,
                request.SourcePropertyCombinationType,
                propertyNames ?? Enumerable.Empty<string>(),
                request.SourcePropertyLanguage,
                request.AdditionalData).Trim();
        }

        /// <summary>
        /// An unknown name is passed through raw, null included; GetFormat and GetLength follow the
        /// same rule.
        /// </summary>
        protected virtual string GetTone(SuggestTextRequest request)
        {
            var aiTone = tones.FirstOrDefault(x => x.Name == request.Tone);
            return aiTone != null ? aiTone.GetDescription() : request.Tone;
        }

        protected virtual string GetFormat(SuggestTextRequest request)
        {
            var aiFormat = formats.FirstOrDefault(x => x.Name == request.Format);
            return aiFormat != null ? aiFormat.GetDescription() : request.Format;
        }

        protected virtual string GetLength(SuggestTextRequest request)
        {
            var aiLength = lengths.FirstOrDefault(x => x.Name == request.Length);
            return aiLength != null ? aiLength.GetDescription() : request.Length;
        }

        /// <summary>
        /// Prefixes each source property name with the part of PropertyName up to and including its
        /// last dot. Example: PropertyName "Blocks.Item.Heading" with "Title,Body" gives
        /// "Blocks.Item.Title,Blocks.Item.Body". It mutates the request, so a second call would
        /// prefix the names again.
        /// </summary>
        private void ProcessSourcePropertyName(SuggestTextRequest request)
        {
            if (IsFaqGadgetRequest(request))
            {
                // FAQ gadgets read the source text directly from the content/properties and inject it via
                // the prompt template itself, so the source property name must not shift the token paths.
                return;
            }

            if (request.UsePropertyConfiguration)
            {
                return;
            }

            // The Equals comparison is ordinal; translation requests and requests without
            // PropertyName or source names keep their names as given.
            if (string.Equals(request.InstructionType, "AiTranslation") || string.IsNullOrEmpty(request.PropertyName)
                || string.IsNullOrEmpty(request.SourcePropertyName))
            {
                return;
            }

            // With no dot, lastIndex is -1 and Substring(0, 0) gives "", so the names stay as they
            // are.
            var lastIndex = request.PropertyName.LastIndexOf('.');
            var path = request.PropertyName.Substring(0, lastIndex + 1);
            // This Split keeps empty entries, so "A,,B" with path "p." becomes "p.A,p.,p.B".
            request.SourcePropertyName = request.SourcePropertyName != null
                ? string.Join(",", request.SourcePropertyName.Split(',').Select(x => path + x))
                : null;
        }

        /// <summary>
        /// Needs a ContentId and a non-empty Base64 result; each missing item raises a localized
        /// ValidationException, and the failure message includes the image name. A null
        /// SourcePropertyName is passed on as an empty string.
        /// </summary>
        private async Task<PropertyImageLoaderResult> GetImageAsStringAsync(SuggestTextRequest request)
        {
            if (string.IsNullOrEmpty(request.ContentId))
            {
                throw new ValidationException(
                    localizationService.Translate(() => LocalizationResources.TextSuggestion.ContentNotSelected));
            }

            var propertyImageLoaderResult = await propertyImageLoader.GetImageAsBase64Async(
                request.GetContentReference(),
                request.SourcePropertyName ?? string.Empty,
                request.SourcePropertyLanguage,
                request.AdditionalData);

            if (string.IsNullOrEmpty(propertyImageLoaderResult.EmbeddedBase64))
            {
                throw new ValidationException(string.Format(
                    localizationService.Translate(() =>
                        LocalizationResources.TextSuggestion.ImageUnreadableOrBlank),
                    propertyImageLoaderResult.ImageName));
            }

            return propertyImageLoaderResult;
        }
    }
}

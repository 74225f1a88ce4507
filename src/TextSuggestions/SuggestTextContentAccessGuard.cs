/*
 * Lets a text-suggestion request proceed only when the current principal can read the content it
 * targets; otherwise it throws a localized ValidationException.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.Security;
using AccessLevel = EPiServer.Security.AccessLevel;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions
{
    public sealed class SuggestTextContentAccessGuard
    {
        private readonly IContentLoader contentLoader;
        private readonly IContentAccessEvaluator contentAccessEvaluator;
        private readonly IPrincipalAccessor principalAccessor;
        private readonly ILocalizationService localizationService;

        public SuggestTextContentAccessGuard(
            IContentLoader contentLoader,
            IContentAccessEvaluator contentAccessEvaluator,
            IPrincipalAccessor principalAccessor,
            ILocalizationService localizationService)
        {
            this.contentLoader = contentLoader;
            this.contentAccessEvaluator = contentAccessEvaluator;
            this.principalAccessor = principalAccessor;
            this.localizationService = localizationService;
        }

        /// <summary>
        /// A request without a content reference passes unchecked.
        /// </summary>
        public void EnsureCanRead(SuggestTextRequest request)
        {
            var reference = request.GetContentReference();

            if (ContentReference.IsNullOrEmpty(reference))
                return;

            // The version is stripped and the loader falls back to the master language, so content
            // missing in the requested language is still found and checked.
            var loaded = contentLoader.TryGet<IContent>(
                reference.ToReferenceWithoutVersion(),
                new LoaderOptions { LanguageLoaderOption.FallbackWithMaster() },
                out var content);

            // A failed load is treated like denied access, so the caller gets the same
            // ContentNotAccessible message whether the content is missing or forbidden.
            if (!loaded || !contentAccessEvaluator.HasAccess(content, principalAccessor.Principal, AccessLevel.Read))
            {
                throw new ValidationException(localizationService.Translate(() =>
                    LocalizationResources.TextSuggestion.ContentNotAccessible));
            }
        }
    }
}

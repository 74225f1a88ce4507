/*
 * Reads what a content issue currently holds and where its source comes from, loading owner and
 * target content in the issue's owner language. Current text comes from one of three places: an
 * image's alt attribute inside rich text, a serialized FAQ property, or a plain string property.
 * Source text comes either from the rendered preview page or from the owner's listed properties
 * joined together. Source properties that hold a content reference, URL, string or rich-text link
 * become SourceContentData or ContentLinkOrUrl values. FAQ properties become FaqModel lists
 * through the resolved converters, each with a stable id. Public methods take content the caller
 * has already loaded and load only what is still null.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Pages;
using Dorvatix.CMS.AiAssistant.PropertyLoaders;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web;
using EPiServer.Web.Routing;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

internal class ContentIssueContentLoader(IHttpContextAccessor httpContextAccessor,
    IContentLoader contentLoader,
    IPropertyLoader propertyLoader,
    IUrlResolver urlResolver,
    IPropertyTextLoader propertyTextLoader,
    FaqModelConverterResolver resolver,
    OptimizelyUrlHelper urlHelper,
    PageHtmlRetriever pageHtmlRetriever,
    ILocalizationService localizationService) : IContentIssueContentLoader
{
    #region Properties

    #endregion

    #region Fields

    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    private readonly IContentLoader _contentLoader = contentLoader;
    private readonly IPropertyLoader _propertyLoader = propertyLoader;
    private readonly IUrlResolver _urlResolver = urlResolver;
    private readonly IPropertyTextLoader _propertyTextLoader = propertyTextLoader;
    private readonly FaqModelConverterResolver _resolver = resolver;
    private readonly OptimizelyUrlHelper _urlHelper = urlHelper;
    private readonly PageHtmlRetriever _pageHtmlRetriever = pageHtmlRetriever;
    private readonly ILocalizationService _localizationService = localizationService;

    #endregion

    #region Constructors

    #endregion

    #region Methods

    /// <summary>
    /// Fixed namespace for deterministic FAQ ids. Changing it gives every FAQ that has no stored id
    /// or content GUID a new id on the next load.
    /// </summary>
    private static readonly Guid FaqGuidNamespace = new("857A60E2-5BB2-4CFE-B45A-ABE3F3414E59");

    /// <summary>
    /// Builds the model for a FAQ that already exists in the CMS. It keeps the converter and the
    /// content area item (null for non-content-area values) so later steps can update the same FAQ
    /// in place.
    /// </summary>
    private static FaqModel CreateCurrentFaqModel(
        IFaq faq,
        ContentIssue contentIssue,
        IContent targetContent,
        IFaqModelConverter faqModelConverter,
        ContentAreaItem contentAreaItem = null)
    {
        var faqModel = faqModelConverter.ConvertToModel(faq);

        faqModel.ModelConverter = faqModelConverter;
        faqModel.Id = ResolveFaqId(faq, faqModel, contentIssue, targetContent, faqModelConverter);
        faqModel.Status = FaqStatus.Existing;
        faqModel.ExistingContentAreaItem = contentAreaItem;

        return faqModel;
    }

    /// <summary>
    /// Picks the id in this order: the id the converter set, then the FAQ's content GUID when the
    /// FAQ is itself content, then a GUID hashed from its context and text. Guid.Empty at any step
    /// means "try the next source".
    /// </summary>
    private static Guid ResolveFaqId(
        IFaq faq,
        FaqModel faqModel,
        ContentIssue contentIssue,
        IContent targetContent,
        IFaqModelConverter faqModelConverter)
    {
        if (faqModel.Id != Guid.Empty)
        {
            return faqModel.Id;
        }

        if (faq is IContent faqContent && faqContent.ContentGuid != Guid.Empty)
        {
            return faqContent.ContentGuid;
        }

        return CreateDeterministicFaqId(faq, faqModel, contentIssue, targetContent, faqModelConverter);
    }

    private static Guid CreateDeterministicFaqId(
        IFaq faq,
        FaqModel faqModel,
        ContentIssue contentIssue,
        IContent targetContent,
        IFaqModelConverter faqModelConverter)
    {
        // Everything that places this FAQ goes into the hash. The parts are the target content
        // GUID as 32 hex digits without hyphens, the language, the property (empty if null), the
        // converter's FAQ type name (falling back to the runtime type) and the normalized question
        // and answer.
        ReadOnlySpan<string> parts =
        [
            targetContent.ContentGuid.ToString("N"),
            contentIssue.OwnerContentLanguage,
            contentIssue.TargetPropertyName ?? string.Empty,
            faqModelConverter.FaqType.FullName ?? faq.GetType().FullName ?? string.Empty,
            StringHelpers.Normalize(faqModel.Question ?? string.Empty),
            StringHelpers.Normalize(faqModel.Answer ?? string.Empty)
        ];

        // Example: parts a, en, Faqs, T, q, x join into "a|en|Faqs|T|q|x". The same inputs always
        // produce the same GUID, while any change to the normalized question or answer produces a
        // new one.
        var split = string.Join("|", parts);

        return DeterministicGuidGenerator.Generate(FaqGuidNamespace, split);
    }

    public bool TryGetOwnerContent(ContentIssue contentIssue, out IContent ownerContent)
    {
        // Both owner and target content are loaded in the owner's language, so a multilingual
        // issue always reads one consistent language version.
        var languageSelector = new LanguageSelector(contentIssue.OwnerContentLanguage);

        return _contentLoader.TryGet(contentIssue.GetOwnerContentReference(), languageSelector, out ownerContent);
    }

    public bool TryGetTargetContent(ContentIssue contentIssue, out IContent targetContent)
    {
        var languageSelector = new LanguageSelector(contentIssue.OwnerContentLanguage);

        return _contentLoader.TryGet(contentIssue.GetTargetContentReference(),
            languageSelector,
            out targetContent);
    }

    /// <summary>
    /// Returns null, rather than throwing, when the issue has no source content or when target or
    /// owner content cannot be loaded. Passing already loaded content skips those loads.
    /// </summary>
    public string GetCurrentText(ContentIssue entity, IContent ownerContent = null, IContent targetContent = null)
    {
        if (entity.SourceContent == null)
        {
            return null;
        }

        // The target is loaded before the owner because even image issues report missing images
        // with the target's ID.
        targetContent ??= TryGetTargetContent(entity, out var content) ? content : null;

        if (targetContent == null)
        {
            return null;
        }

        ownerContent ??= TryGetOwnerContent(entity, out var ownerContentFromContentIssue) ? ownerContentFromContentIssue : null;

        if (ownerContent == null)
        {
            return null;
        }

        // An image issue whose source property is rich text reads the alt text of the matching img
        // tag. An image source of any other type falls through to the target property read below.
        if ((ContentIssueType)entity.ContentIssueType == ContentIssueType.AltText)
        {
            var sourceData = _propertyLoader.GetSourceData(ownerContent, entity.SourcePropertyName);

            if (sourceData == null)
            {
                throw new InvalidOperationException(BuildSourceContentNotFoundMessage(entity.SourcePropertyName, targetContent.ContentLink.ID));
            }

            if (sourceData is XhtmlString xhtmlString)
            {
                // A permanent link stored with a leading "~" is compared without it, so
                // "~/images/a.png" matches src "/images/a.png". The match is an exact string match
                // on the first such tag.
                var permanentLink = entity.SourceContent.StartsWith("~") ? entity.SourceContent.Substring(startIndex: 1) : entity.SourceContent;
                var xhtmlStringDocument = new HtmlDocument();

                xhtmlStringDocument.LoadHtml(xhtmlString.ToHtmlString());

                var node = xhtmlStringDocument.DocumentNode.Descendants("img").FirstOrDefault(x => x.GetAttributeValue("src", null) == permanentLink);

                if (node == null)
                {
                    throw new InvalidOperationException(BuildImageNotFoundMessage(permanentLink, targetContent.ContentLink.ID));
                }

                // Returns null when the tag has no alt attribute, which differs from the exception
                // thrown when the tag is missing.
                return node.Attributes["alt"]?.Value;
            }
        }

        if (string.IsNullOrEmpty(entity.TargetPropertyName))
        {
            return null;
        }

        var propertyData = _propertyLoader.GetPropertyData(targetContent, entity.TargetPropertyName);

        // FAQ values such as content areas or lists are returned as JSON, because they are not
        // strings and the cast below would return null for them.
        if ((ContentIssueType)entity.ContentIssueType == ContentIssueType.Faq)
        {
            return UnifiedJsonSerializer.Serialize(propertyData?.Value);
        }

        // Non-string property values yield null here.
        return propertyData?.Value as string;
    }

    public object GetCurrentValue(ContentIssue entity, IContent targetContent)
    {
        if (string.IsNullOrEmpty(entity.TargetPropertyName))
        {
            return null;
        }

        return _propertyLoader.GetPropertyData(targetContent, entity.TargetPropertyName)?.Value;
    }

    public async Task<string> GetSourceTextAsync(ContentIssue contentIssue, IContent ownerContent = null)
    {
        // The rendered page is used only when the issue type allows page content as a source and
        // no source properties are named. Otherwise the named properties are read.
        if (contentIssue.SupportPageContentAsSource() && string.IsNullOrEmpty(contentIssue.SourcePropertyName))
        {
            ownerContent ??= TryGetOwnerContent(contentIssue, out var content) ? content : null;

            if (ownerContent == null)
            {
                throw new AiAssistantException(_localizationService.Translate(() => LocalizationResources.ContentIssue.OwnerContentNotFound));
            }

            // Only pages have a preview URL to render, so blocks or media as owner content fail
            // here.
            if (ownerContent is not PageData pageData)
            {
                throw new AiAssistantException(
                    "The source data is configured as a page, but the received content does not match the page type.");
            }

            var previewUrl = await GetPreviewUrlAsync(contentIssue, pageData);
            // The page is fetched through the preview API, forwarding the current request when one
            // exists. Only the body text is used.
            var (_, pageBodyText) = await _pageHtmlRetriever.GetPageTextAsync(previewUrl,
                isPreview: true,
                _httpContextAccessor.HttpContext?.Request);

            return pageBodyText;
        }

        // Source property names are comma separated and empty entries are dropped, so
        // "Title,,Intro" reads Title and Intro.
        var propertyNames = contentIssue.SourcePropertyName.Split(",", StringSplitOptions.RemoveEmptyEntries);

        // The combination type tells the text loader how to merge several properties into one
        // string.
        var sourcePropertyAsString = _propertyTextLoader.GetPropertyAsString(contentIssue.GetOwnerContentReference(),
                ((PropertyCombinationType)contentIssue.SourcePropertyCombinationType),
                propertyNames,
                contentIssue.OwnerContentLanguage,
                new Dictionary<string, object>());

        return sourcePropertyAsString;
    }

    /// <summary>
    /// Checks the source value in this order: content reference, Url, plain string, then rich text
    /// with a recorded source link. Any other type, and rich text without a source link, throws.
    /// </summary>
    public async Task<SourceContentData> GetSourceContentDataAsync(IContent ownerContent, ContentIssue contentIssue)
    {
        var sourceData = _propertyLoader.GetSourceData(ownerContent, contentIssue.SourcePropertyName);

        if (sourceData == null)
        {
            throw new InvalidOperationException(BuildSourceContentNotFoundMessage(contentIssue.SourcePropertyName, ownerContent.ContentLink.ID));
        }

        if (sourceData is ContentReference contentReference)
        {
            return await BuildSourceContentDataAsync(contentIssue, contentReference);
        }

        if (sourceData is Url url)
        {
            return await BuildSourceContentData(contentIssue, url.ToString());
        }

        if (sourceData is string urlString)
        {
            return await BuildSourceContentData(contentIssue, urlString);
        }

        if (sourceData is XhtmlString && contentIssue.SourceContent != null)
        {
            // A "~" prefix marks a permanent link, so the content is looked up by its GUID instead
            // of routed as a URL.
            if (contentIssue.SourceContent.StartsWith("~"))
            {
                var guid = PermanentLinkUtility.GetGuid(contentIssue.SourceContent);
                var content = _contentLoader.Get<IContent>(guid, new LanguageSelector(contentIssue.OwnerContentLanguage));

                return await BuildSourceContentDataAsync(contentIssue, content);
            }

            return await BuildSourceContentData(contentIssue, contentIssue.SourceContent);
        }

        throw new InvalidOperationException(BuildSourceContentNotFoundMessage(contentIssue.SourcePropertyName, ownerContent.ContentLink.ID));
    }

    /// <summary>
    /// All three URLs are built for the owner's language. Url carries the preview address, while
    /// PublicUrl and EditorialUrl carry the others.
    /// </summary>
    protected async Task<SourceContentData> BuildSourceContentDataAsync(ContentIssue contentIssue, IContent content)
    {
        var publicUrl = _urlHelper.GetPublicUrl(content.ContentLink, contentIssue.OwnerContentLanguage);
        var previewUrl = _urlHelper.GetPreviewUrl(content.ContentLink, contentIssue.OwnerContentLanguage);
        var editorialUrl = _urlHelper.GetEditorialUrl(content.ContentLink, contentIssue.OwnerContentLanguage);

        var sourceContentData = new SourceContentData
        {
            ContentIssueId = contentIssue.Id,
            Name = content.Name,
            Url = previewUrl,
            PublicUrl = publicUrl,
            EditorialUrl = editorialUrl
        };

        return sourceContentData;
    }

    private async Task<string> GetPreviewUrlAsync(ContentIssue contentIssue, IContent content)
    {
        return _urlHelper.GetPreviewUrl(content.ContentLink, contentIssue.OwnerContentLanguage);
    }

    protected async Task<SourceContentData> BuildSourceContentDataAsync(ContentIssue contentIssue, ContentReference contentReference)
    {
        var content = _contentLoader.Get<IContent>(contentReference, new LanguageSelector(contentIssue.OwnerContentLanguage));

        return await BuildSourceContentDataAsync(contentIssue, content);
    }

    /// <summary>
    /// Routes the URL to CMS content. When nothing is routed, the URL is treated as an outside or
    /// file address: it becomes the name (via its file name) and both URLs, and no editorial URL is
    /// given.
    /// </summary>
    protected async Task<SourceContentData> BuildSourceContentData(ContentIssue contentIssue, string url)
    {
        var content = _urlResolver.Route(new UrlBuilder(url));

        if (content == null)
        {
            var sourceContentData = new SourceContentData
            {
                ContentIssueId = contentIssue.Id,
                Name = PathHelpers.GetFileName(url),
                Url = url,
                PublicUrl = url,
                EditorialUrl = null
            };

            return sourceContentData;
        }

        return await BuildSourceContentDataAsync(contentIssue, content);
    }

    /// <summary>
    /// Unlike GetSourceContentDataAsync, this returns a reference, a URL or both, without building
    /// names or preview links.
    /// </summary>
    public ContentLinkOrUrl GetSourcePropertyContentLinkOrUrl(IContent ownerContent, ContentIssue contentIssue)
    {
        var sourceData = _propertyLoader.GetSourceData(ownerContent, contentIssue.SourcePropertyName);

        if (sourceData == null)
        {
            throw new InvalidOperationException(BuildSourceContentNotFoundMessage(contentIssue.SourcePropertyName, ownerContent.ContentLink.ID));
        }

        switch (sourceData)
        {
            case ContentReference contentReference:
                return new ContentLinkOrUrl
                {
                    ContentReference = contentReference
                };

            case Url url:
                {
                    var urlString = url.ToString();

                    // Only URLs ending in ".aspx" (any case) are resolved to content. Anything
                    // else is passed through as a URL.
                    if (!urlString.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                    {
                        return new ContentLinkOrUrl
                        {
                            Url = url.ToString()
                        };
                    }

                    // The link is resolved to a routable URL first. Routing that URL gives the
                    // content, and when no content is found the reference is null and no URL is
                    // set.
                    var urlForContent = _urlResolver.GetUrl(urlString);
                    var content = _urlResolver.Route(new UrlBuilder(urlForContent));

                    return new ContentLinkOrUrl
                    {
                        ContentReference = content?.ContentLink
                    };
                }

            case string url:
                {
                    return new ContentLinkOrUrl
                    {
                        Url = url
                    };
                }

            case XhtmlString when contentIssue.SourceContent != null:
                {
                    // Check if the url is valif absolute url, if its absulte then the source could be on other domain.
                    if (Uri.TryCreate(contentIssue.SourceContent, UriKind.Absolute, out var absoluteUri))
                    {
                        return new ContentLinkOrUrl
                        {
                            Url = absoluteUri.ToString()
                        };
                    }

                    // A non-empty permanent link means the relative source points at CMS content.
                    // Otherwise the source text is returned as a URL unchanged.
                    var permanentLink = _urlResolver.GetPermanent(contentIssue.SourceContent, true);

                    // Convert content links back to page links
                    if (!string.IsNullOrEmpty(permanentLink))
                    {
                        return GetContentLinkOrUrlFromPermanentLink(permanentLink, contentIssue.OwnerContentLanguage);
                    }

                    return new ContentLinkOrUrl
                    {
                        Url = contentIssue.SourceContent
                    };
                }

            default:
                throw new NotSupportedException($"Not supported data type {sourceData.GetType()} on the source property.");
        }
    }

    /// <summary>
    /// The converters are resolved before any early return so the out parameter is always set, even
    /// when the list comes back empty.
    /// </summary>
    public List<FaqModel> GetCurrentCmsFaqs(ContentIssue contentIssue, IContent targetContent, out IReadOnlyList<IFaqModelConverter> faqModelConverters)
    {
        faqModelConverters = _resolver.ResolveAll(contentIssue);

        if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
        {
            return [];
        }

        targetContent ??= TryGetTargetContent(contentIssue, out var content) ? content : null;

        if (targetContent == null)
        {
            return [];
        }

        // Every early exit returns an empty list, never null, so callers can iterate without
        // checks.
        var currentValue = GetCurrentValue(contentIssue, targetContent);

        if (currentValue == null)
        {
            return [];
        }

        if (faqModelConverters.Count == 0)
        {
            return [];
        }

        var faqModels = new List<FaqModel>();

        if (currentValue is ContentArea contentArea)
        {
            // Content area items are kept in their original order. Items holding no FAQ, or a FAQ
            // that no converter's type accepts, are skipped.
            foreach (var contentAreaItem in contentArea.Items)
            {
                var faq = contentAreaItem.GetFaqFromContentAreaItem();

                if (faq == null)
                {
                    continue;
                }

                // The first converter whose FAQ type accepts the item wins, so converter order
                // decides when several types match.
                var faqModelConverter = faqModelConverters.FirstOrDefault(x => x.FaqType.IsInstanceOfType(faq));

                if (faqModelConverter == null)
                {
                    continue;
                }

                faqModels.Add(CreateCurrentFaqModel(faq, contentIssue, targetContent, faqModelConverter, contentAreaItem));
            }

            return faqModels;
        }

        // Any value other than a content area needs exactly one converter. Single throws when more
        // than one is resolved, since zero has already returned.
        var singleFaqModelConverter = faqModelConverters.Single();

        foreach (var faq in singleFaqModelConverter.GetFaqsFromPropertyValue(currentValue))
        {
            faqModels.Add(CreateCurrentFaqModel(faq, contentIssue, targetContent, singleFaqModelConverter));
        }

        return faqModels;
    }

    private ContentLinkOrUrl GetContentLinkOrUrlFromPermanentLink(string permanentLink, string ownerContentLanguage)
    {
        var guid = PermanentLinkUtility.GetGuid(permanentLink);
        var content = _contentLoader.Get<IContent>(guid, new LanguageSelector(ownerContentLanguage));
        // ForceAbsolute makes the URL absolute, and the result carries both the content reference
        // and that URL.
        var urlForContent = _urlResolver.GetUrl(content.ContentLink, null, new UrlResolverArguments
        {
            ForceAbsolute = true
        });

        var contentLinkOrUrl = new ContentLinkOrUrl
        {
            ContentReference = content.ContentLink,
            Url = urlForContent
        };

        return contentLinkOrUrl;
    }

    private static string BuildSourceContentNotFoundMessage(string sourcePropertyName, int contentId)
    {
        return $"Could not get content from the source property \"{sourcePropertyName}\" in the content {contentId}.";
    }

    private static string BuildImageNotFoundMessage(string permanentLink, int contentId)
    {
        return $"The image {permanentLink} not found in the content {contentId}.";
    }

    #endregion
}

/*
 * Finds the content references of a page and all its descendants from a search text that is a URL
 * or a host and path. FilterByUrlAsync rejects bad characters or an unknown language, and the
 * public overload narrows the site applications to one when the id matches. The private iterator
 * then, for each application, builds an absolute URL and routes it to content. It checks the
 * content is a page or catalog item in the requested language, then yields it followed by its
 * matching descendants. Results are lazy, so routing and loading happen only when the caller
 * enumerates the sequence.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Web.Routing;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features
{
    public class PageFilterService : IPageFilterService
    {
        private readonly IUrlResolver _urlResolver;
        private readonly IContentLoader _contentLoader;
        private readonly IUnifiedApplicationRepository _unifiedApplicationRepository;
        /// <summary>
        /// Matches any single character outside letters, digits and / . _ ? # = &amp; : @ -, so one
        /// space or percent sign in the input is enough to return no results.
        /// </summary>
        private static readonly Regex _urlSafeRegex = new Regex(@"[^a-zA-Z0-9/\._?#=&:\@-]", RegexOptions.Compiled);

        public ILogger Logger;

        public PageFilterService(
            IUrlResolver urlResolver,
            IContentLoader contentLoader,
            IUnifiedApplicationRepository unifiedApplicationRepository)
        {
            _urlResolver = urlResolver;
            _contentLoader = contentLoader;
            _unifiedApplicationRepository = unifiedApplicationRepository;
            Logger = LogManager.GetLogger(typeof(PageFilterService));
        }

        public async Task<IEnumerable<ContentReference>> FilterByUrlAsync(string searchTextOrUrl, Guid? siteDefinitionId = null, string language = null)
        {
            // Trimming first means outer spaces are tolerated while inner spaces are rejected; a
            // null search text throws here.
            searchTextOrUrl = searchTextOrUrl.Trim();

            if (_urlSafeRegex.IsMatch(searchTextOrUrl) || !CultureHelpers.TryGetCultureInfo(language, out var cultureInfo))
            {
                return Array.Empty<ContentReference>();
            }

            return await this.SearchDescendantsAndSelfByExactUrl(searchTextOrUrl, siteDefinitionId, cultureInfo);
        }

        public async Task<IEnumerable<ContentReference>> SearchDescendantsAndSelfByExactUrl(string searchText, Guid? siteDefinitionId, CultureInfo cultureInfo)
        {
            var applications = (await _unifiedApplicationRepository.ListAsync()).ToList();
            // An id that matches no application is treated like no id, so the search falls back to
            // every application instead of returning nothing.
            var siteDefinitionApplication = !siteDefinitionId.HasValue
                ? null
                : applications.FirstOrDefault(x => x.Id == siteDefinitionId);
            var specificOrAllApplications = siteDefinitionApplication is not null
                ? new List<UnifiedApplication>(1) { siteDefinitionApplication }
                : applications;

            // The await above only covers loading the applications; the returned sequence is
            // evaluated when enumerated.
            return this.SearchDescendantsAndSelfByExactUrl(searchText, specificOrAllApplications, cultureInfo);
        }

        private static string NormalizeUrl(string url, UnifiedApplication application, CultureInfo cultureInfo)
        {
            var hostDefinition = application.GetPrimaryHost(cultureInfo);
            var hostDefinitionUrl = hostDefinition?.Url;
            var authority = hostDefinitionUrl is null
                ? application.Url
                : new Uri($"{GetScheme(hostDefinitionUrl)}://{hostDefinition.Authority}".TrimEnd('/'));

            var urlIsAbsolute = Uri.TryCreate(url, UriKind.Absolute, out _) && url.Contains("://");
            return urlIsAbsolute
                ? url
                : authority.Scheme + "://" + url.TrimStart('/');

            string GetScheme(Uri uri)
            {
                // A host URL without a scheme falls back to https.
                var scheme = !string.IsNullOrEmpty(uri.Scheme)
                    ? uri.Scheme
                    : Uri.UriSchemeHttps;

                return scheme;
            }
        }

        private IEnumerable<ContentReference> SearchDescendantsAndSelfByExactUrl(string searchText, IEnumerable<UnifiedApplication> applications, CultureInfo cultureInfo)
        {
            var yieldedReferences = new HashSet<ContentReference>();
            foreach (var application in applications)
            {
                // Skipping applications without a URL keeps the NormalizeUrl fallback to
                // application.Url from being null.
                var url = application.Url;
                if (url is null)
                {
                    continue;
                }

                var normalizedUrl = NormalizeUrl(searchText, application, cultureInfo);
                UrlBuilder? urlBuilder;

                try
                {
                    urlBuilder = new UrlBuilder(normalizedUrl);
                }
                catch (UriFormatException)
                {
                    // Leaving the loop ends the whole enumeration, so later applications are not
                    // tried; the same holds for each break below.
                    break;
                }

                IContent? page;
                try
                {
                    page = _urlResolver.Route(urlBuilder);
                }
                catch (UriFormatException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other routing error is logged at critical level before the search stops.
                    Logger.Log(Level.Critical, ex.Message, ex);
                    break;
                }

                if (page is null)
                {
                    break;
                }

                if (!IsValidContent(page))
                {
                    break;
                }

                // The cast relies on content that passed IsValidContent implementing ILocalizable;
                // content in another culture than requested stops the search.
                var pageLanguage = ((ILocalizable)page).Language;
                if (!Equals(cultureInfo, pageLanguage))
                {
                    break;
                }

                var pageLanguageName = pageLanguage.Name;

                // Another application may route to the same page; it and its descendants are yielded once.
                if (!yieldedReferences.Add(page.ContentLink))
                {
                    continue;
                }

                yield return page.ContentLink;

                var descendants = _contentLoader.GetDescendents(page.ContentLink);
                // Descendants are loaded in the routed page's language and filtered with the same
                // page-or-catalog rule.
                var validContents = _contentLoader.GetItems(descendants, new LanguageSelector(pageLanguageName));
                var includedContents = validContents.Where(x => IsValidContent(x) && yieldedReferences.Add(x.ContentLink));

                foreach (var content in includedContents)
                {
                    yield return content.ContentLink;
                }
            }
        }

        /// <summary>
        /// Accepts PageData, otherwise walks up the runtime type's base classes and accepts any
        /// type deriving from a class named EntryContentBase, NodeContent or CatalogContentBase,
        /// matched by simple name only.
        /// </summary>
        private bool IsValidContent(IContent content)
        {
            // Check for PageData
            if (content is PageData)
            {
                return true;
            }

            // Check for catalog content by base type name
            var contentType = content.GetType();
            while (contentType != null && contentType != typeof(object))
            {
                if (contentType.Name == "EntryContentBase" || contentType.Name == "NodeContent" || contentType.Name == "CatalogContentBase")
                {
                    return true;
                }
                contentType = contentType.BaseType;
            }

            return false;
        }
    }
}

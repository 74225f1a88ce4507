/*
 * Builds links for a content item in a given language: the edit-mode link, the public link and the
 * edit-mode preview. Edit links join the edit path from IOptimizelyUrlResolver with a query and a
 * fragment that name the content, while public and preview links come from IUrlResolver. When a
 * SiteDefinition is passed, GetSiteUrl picks that site's host for the language. Its address,
 * stripped of slashes at both ends, is then put in front of the relative link.
 */
using System;
using System.Globalization;
using System.Linq;
using EPiServer.Core;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Dorvatix.CMS.AiAssistant.Infrastructure;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.UrlHelpers
{
    public class UrlHelper
    {
        private readonly IOptimizelyUrlResolver _optimizelyUrlResolver;
        private readonly IUrlResolver _urlResolver;

        public UrlHelper(IOptimizelyUrlResolver optimizelyUrlResolver, IUrlResolver urlResolver)
        {
            _optimizelyUrlResolver = optimizelyUrlResolver;
            _urlResolver = urlResolver;
        }

        /// <summary>
        /// Gets the editorial URL.
        /// </summary>
        /// <param name="contentReference">The content reference.</param>
        /// <param name="language">The language.</param>
        /// <param name="siteDefinition">The optional site definition for full URL.</param>
        /// <returns></returns>
        public string GetEditorialUrl(
            ContentReference contentReference,
            string language,
            SiteDefinition siteDefinition = null)
        {
            var relativeUrl = GetRelativeEditorialUrl(contentReference, language);
            if (siteDefinition is null)
            {
                return relativeUrl;
            }

            var siteUrl = GetSiteUrl(siteDefinition, language);
            // Trimming drops the trailing slash that a root address usually ends with, so joining
            // it with a relative link that starts with '/' does not double the slash.
            var cleanedSiteUrl = siteUrl.Trim('/');
            return $"{cleanedSiteUrl + relativeUrl}";
        }

        /// <summary>
        /// Gets the site URL.
        /// </summary>
        /// <param name="siteDefinition">The site definition.</param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        public string GetSiteUrl(
            SiteDefinition siteDefinition,
            string language)
        {
            // CreateSpecificCulture turns a neutral name such as en into a specific culture, and
            // throws for null or an unknown name.
            var cultureInfo = CultureInfo.CreateSpecificCulture(language);
            var hostDefinition = siteDefinition.GetPrimaryHost(cultureInfo);
            // Falls back in order: the primary host for that culture, then the first host of type
            // Undefined if it has a Url, then the site's own SiteUrl.
            if (hostDefinition is not null)
            {
                return hostDefinition.Url.ToString();
            }

            var anyHostDefinition = siteDefinition.Hosts
                .FirstOrDefault(x => x.Type == HostDefinitionType.Undefined);

            return (anyHostDefinition?.Url is not null
                ? anyHostDefinition.Url.ToString()
                : siteDefinition.SiteUrl.ToString());
        }

        /// <summary>
        /// Gets the public URL.
        /// </summary>
        /// <param name="contentReference">The content reference.</param>
        /// <param name="language">The language.</param>
        /// <param name="siteDefinition">The site definition.</param>
        /// <returns></returns>
        public string GetPublicUrl(
            ContentReference contentReference,
            string language,
            SiteDefinition siteDefinition = null)
        {
            if (siteDefinition is null)
            {
                // With no site, the resolver itself is asked for an absolute link, so the host
                // comes from its routing rather than from GetSiteUrl.
                var pageUrl = _urlResolver.GetUrl(contentReference, language, new UrlResolverArguments
                {
                    ForceAbsolute = true,
                });

                return pageUrl;
            }

            var siteUrl = GetSiteUrl(siteDefinition, language);
            var cleanedSiteUrl = siteUrl.Trim('/');
            // With a site, only the relative path comes from the resolver and the host comes from
            // GetSiteUrl.
            var relativeUrl = UrlResolverExtensions.GetUrl(_urlResolver, contentReference, language);
            return $"{cleanedSiteUrl + relativeUrl}";
        }

        public string GetPreviewUrl(ContentReference contentReference, string language)
        {
            // Edit context mode gives the preview link used in edit view; like the public link, it
            // is forced to be absolute.
            var previewUrl = _urlResolver.GetUrl(contentReference, language, new UrlResolverArguments
            {
                ContextMode = ContextMode.Edit,
                ForceAbsolute = true,
            });

            return previewUrl;
        }

        private string GetRelativeEditorialUrl(
            ContentReference contentReference,
            string language)
        {
            var editUrl = _optimizelyUrlResolver.Resolve().EditUrl;
            // The language goes in the query string and the content reference, in its string form,
            // goes in the hash fragment.
            var relativeUrl = $"{editUrl}?language={language}#context=epi.cms.contentdata:///{contentReference}";

            return relativeUrl;
        }
    }
}

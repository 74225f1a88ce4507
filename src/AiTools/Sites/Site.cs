/*
 * Holds one site's id, name, URL, start page, asset roots and optional external content providers.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.ContentProviders;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Sites
{
    public class Site
    {
        public Site(Guid id, string name, Uri siteUrl, ContentReference startPage)
        {
            this.Id = id;
            this.Name = name;
            this.StartPage = startPage;
            this.SiteUrl = siteUrl;
        }

        public Guid Id { get; }
        public string Name { get; }
        public ContentReference StartPage { get; }
        /// <summary>
        /// The asset roots, provider list and supported categories stay null until they are
        /// assigned after construction.
        /// </summary>
        public ContentReference GlobalAssetRoot { get; set; }
        public ContentReference SiteAssetsRoot { get; set; }
        public Uri SiteUrl { get; set; }
        public IEnumerable<IExternalContentProvider> ExternalContentProviders { get; set; }
        public IEnumerable<SiteProfileCategory> SupportedCategories { get; set; }

        /// <summary>
        /// Any non-null provider collection marks the site external, even an empty one.
        /// </summary>
        public bool IsExternal => ExternalContentProviders != null;
    }
}

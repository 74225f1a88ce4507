/*
 * Supplies the CMS's own sites to the site provider by turning every application from the unified
 * repository into a Site.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using EPiServer.Web;

namespace Dorvatix.CMS.AiAssistant.AiTools.Sites
{
    public class CmsSiteContributor : ISiteContributor
    {
        private readonly IUnifiedApplicationRepository _unifiedApplicationRepository;
        public CmsSiteContributor(IUnifiedApplicationRepository repository)
        {
            this._unifiedApplicationRepository = repository;
        }

        /// <summary>
        /// Contributors are read in ascending priority, so zero puts these sites ahead of
        /// contributors with higher values.
        /// </summary>
        public int Priority => 0;

        public async Task<IEnumerable<Site>> GetSitesAsync()
        {
            var applications = await this._unifiedApplicationRepository.ListAsync();
            return applications.Select(this.FromUnifiedApplication);
        }

        /// <summary>
        /// Every site shares one global assets root but keeps its own assets root. No external
        /// providers are set here, so these sites report IsExternal as false. Subclasses can
        /// override the mapping.
        /// </summary>
        protected virtual Site FromUnifiedApplication(UnifiedApplication application)
        {
            var globalAssetsRoot = SystemDefinition.Current.GlobalAssetsRoot;
            var site = new Site(
                application.Id,
                application.DisplayName,
                application.Url,
                application.EntryPoint)
            {
                GlobalAssetRoot = globalAssetsRoot,
                SiteAssetsRoot = application.AssetsRoot

            };

            return site;
        }
    }
}

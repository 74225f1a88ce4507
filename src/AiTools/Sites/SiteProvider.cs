/*
 * Merges the sites from every registered contributor and finds one site by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Sites
{
    public class SiteProvider : ISiteProvider
    {
        private readonly IEnumerable<ISiteContributor> _siteContributors;
        public SiteProvider(IEnumerable<ISiteContributor> siteContributors)
        {
            this._siteContributors = siteContributors;
        }

        public async Task<IEnumerable<Site>> GetAllAsync()
        {
            // All contributors are queried at once. Task.WhenAll keeps input order, so the sites
            // come back concatenated in ascending priority, and one failing contributor fails the
            // whole call.
            var tasks = this._siteContributors
                .OrderBy(x => x.Priority)
                .Select(async siteContributor => await siteContributor.GetSitesAsync());
            var result = await Task.WhenAll(tasks);

            return result.SelectMany(x => x);
        }

        public async Task<Site> GetByIdAsync(Guid siteId)
        {
            var sites = await this.GetAllAsync();
            // When ids collide, the site from the contributor with the lower priority value wins.
            // Returns null when no site matches.
            return sites.FirstOrDefault(x => x.Id == siteId);
        }
    }
}

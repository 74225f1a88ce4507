/*
 * Wraps the CMS applications in UnifiedApplication objects and finds one of them by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Extensions;
using EPiServer.Applications;

namespace Dorvatix.CMS.AiAssistant.AiTools.Sites
{
    internal sealed class UnifiedApplicationRepository : IUnifiedApplicationRepository
    {
        private readonly IApplicationRepository _applicationRepository;

        public UnifiedApplicationRepository(IApplicationRepository applicationRepository)
        {
            this._applicationRepository = applicationRepository;
        }

        public async Task<IEnumerable<UnifiedApplication>> ListAsync()
        {
            var applications = await this._applicationRepository.ListAsync();

            // The projection is deferred, so new wrappers are created each time the result is
            // enumerated.
            return applications.Select(x => new UnifiedApplication(x));
        }

        /// <summary>
        /// Loads the whole application list and returns the first application whose id matches.
        /// When none matches it returns null, so callers must check for it.
        /// </summary>
        public async Task<UnifiedApplication> GetAsync(System.Guid id)
        {
            var applications = await this._applicationRepository.ListAsync();
            var application = applications.FirstOrDefault(x => x.GetApplicationId() == id);
            return application is not null ? new UnifiedApplication(application) : null;
        }
    }
}

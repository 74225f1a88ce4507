/*
 * Builds the dashboard counts from two repositories. Alt-text issues are counted per content issue
 * type in the content issue repository and then summed. Metadata and FAQ issues are counted
 * through the issue page repository. Each category is mapped to its issue types by
 * ToContentIssueTypes, while FAQ uses the single Faq type. The three awaits run one after another,
 * and the response always carries a model.
 */
using System.Linq;
using System.Threading.Tasks;

using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Dashboard {
    internal class DashboardService : IDashboardService {
        private IContentIssueRepository _contentIssueRepository;
        private IIssuePageRepository _issuePageRepository;

        public DashboardService(IContentIssueRepository contentIssueRepository, IIssuePageRepository issuePageRepository) {
            _contentIssueRepository = contentIssueRepository;
            _issuePageRepository = issuePageRepository;
        }

        public async Task<GetDashboardResponse> GetDashboardAsync() {
            DashboardModel model = new DashboardModel();

            // CountUnresolvedIssuesAsync yields one entry per issue type, and
            // ContentIssueTypeCount is summed over them, so entries of 3 and 5 give 8 and an empty
            // result gives 0.
            model.AltTextIssuesCount = (await _contentIssueRepository.CountUnresolvedIssuesAsync(SiteProfileCategory.AltText.ToContentIssueTypes())).Sum(x => x.ContentIssueTypeCount);
            model.MetadataIssuesCount = await _issuePageRepository.CountAsync(null, SiteProfileCategory.Metadata.ToContentIssueTypes(), excludeResolvedPage: true);
            model.FaqIssuesCount = await _issuePageRepository.CountAsync(null, new[] { ContentIssueType.Faq }, excludeResolvedPage: true);

            return new GetDashboardResponse {
                Data = model
            };
        }
    }
}

/*
 * Issue publisher for page content. It hands all nine dependencies unchanged to
 * DefaultContentIssuePublisherBase, which supplies the publishing behaviour, and adds only its
 * provider name. The empty ProviderName is what sets it apart from the catalog publisher, which
 * reports CatalogContent.
 */
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

using EPiServer;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues {
    /// <summary>
    /// Meets IContentIssuePublisher entirely through members inherited from the base class. This
    /// type adds only the ProviderName override.
    /// </summary>
    internal class CmsContentIssuePublisher : DefaultContentIssuePublisherBase, IContentIssuePublisher {
        /// <summary>
        /// Takes the same dependencies in the same order as the base constructor and passes each
        /// one straight through, with no state of its own.
        /// </summary>
        public CmsContentIssuePublisher(
            IContentIssueRepository contentIssueRepository,
            IPropertyLoader propertyLoader,
            ITextPropertyUpdater textPropertyUpdater,
            IContentLoader contentLoader,
            IIssuePageContentIssueRepository issuePageContentIssueRepository,
            IIssueValidatorService issueValidator,
            IContentIssueMapper contentIssueMapper,
            IPermissionEvaluator permissionEvaluator,
            ILocalizationService localizationService
            )
            : base(
                contentIssueRepository,
                propertyLoader,
                textPropertyUpdater,
                contentLoader,
                issuePageContentIssueRepository,
                issueValidator,
                contentIssueMapper,
                permissionEvaluator,
                localizationService
                ) {
        }

        /// <summary>
        /// string.Empty is the only value that separates this publisher from the catalog publisher.
        /// </summary>
        public override string ProviderName => string.Empty;
    }
}

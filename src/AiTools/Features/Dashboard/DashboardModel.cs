/*
 * Carries the three open-issue counts shown on the dashboard, plus a licensing flag.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Dashboard {
    public class DashboardModel {
        public int AltTextIssuesCount { get; set; }
        public int MetadataIssuesCount { get; set; }
        public int FaqIssuesCount { get; set; }
        public bool IsLicensed { get; set; }
    }
}

// TEMPORARY (lead): empty declarations of the chat tool services that the chat part has not landed
// yet, so the rest of the add-on compiles past declarations. The chat part deletes this file when
// it adds the real classes.
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment { internal class AssessmentChatService {} }
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue { internal class ContentIssueSummaryService {} internal class ListContentIssuePagesService {} internal class PageContentIssueReportService {} }
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc { internal class GscChatQueryService {} }

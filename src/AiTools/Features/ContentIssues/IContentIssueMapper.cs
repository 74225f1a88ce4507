/*
 * Declares one asynchronous mapping from a content issue entity to its model. The principal, the
 * error message and the severity override are all optional and default to null.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public interface IContentIssueMapper
{
    Task<ContentIssueModel> ToContentIssueModelAsync(
        ContentIssue contentIssue,
        IPrincipal principal = null,
        string errorMessage = null,
        ContentIssueMessageSeverity? severityOverride = null);
}

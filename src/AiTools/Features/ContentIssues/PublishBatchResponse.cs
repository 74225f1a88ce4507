/*
 * Returns the ContentIssueModel results of a publish batch in the shared list response shape.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public class PublishBatchResponse 
    : ListResponse<ContentIssueModel>
{
}

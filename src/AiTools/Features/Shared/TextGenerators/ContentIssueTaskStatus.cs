/*
 * Per-issue record within a batch run: whether to save the suggested text, how many retries have
 * happened, and the delay in milliseconds.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

internal class ContentIssueTaskStatus
{
public ContentIssueTaskStatus(ContentIssue contentIssue)
{
ContentIssue = contentIssue;
}

public ContentIssue ContentIssue { get; set; }
public bool SaveSuggestedText { get; set; }
public int Retried { get; set; }
public int DelayInMilliseconds { get; set; }
}

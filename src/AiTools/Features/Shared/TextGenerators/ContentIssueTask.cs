/*
 * Pairs a content issue with its suggestion work, held in a Lazy so the task starts only when
 * Value is first read.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

internal class ContentIssueTask(ContentIssue contentIssue, Lazy<Task<SuggestTextModel>> task)
{
public ContentIssue ContentIssue { get; set; } = contentIssue;
public Lazy<Task<SuggestTextModel>> Task { get; set; } = task;
}

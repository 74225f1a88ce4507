/*
 * Holds the state of one batch suggestion run for a site profile. This covers its status, a
 * priority queue of pending content issue tasks, per-issue statuses keyed by Guid, run options,
 * the requesting principal and a cancellation source.
 */
using System.Collections.Concurrent;
using System.Security.Principal;
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

internal class SiteProfileTask(SiteProfile siteProfile)
{
public SiteProfile SiteProfile { get; } = siteProfile;
public SiteProfileTaskStatus Status { get; set; } = new();
/// <summary>
/// PriorityQueue dequeues the task with the lowest int priority first.
/// </summary>
public PriorityQueue<ContentIssueTask, int> ContentIssueQueue { get; } = new();
public ConcurrentDictionary<Guid, ContentIssueTaskStatus> ContentIssueTaskStatuses { get; } = new();
public ContentIssueTaskStatus? CurrentContentIssueTaskStatus { get; set; }
public bool SaveSuggestedText { get; set; }
public IPrincipal? Principal { get; set; }
public string UserEmailOrUsername { get; set; } = string.Empty;
public bool SkipIfAlreadyGeneratedByAi { get; set; }
public CancellationTokenSource CancellationTokenSource { get; } = new();
/// <summary>
/// Every read returns the token of the single source created with this task, so cancelling that
/// source stops all holders.
/// </summary>
public CancellationToken CancellationToken => CancellationTokenSource.Token;
}

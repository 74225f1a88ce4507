/*
 * Exposes four read-only counts: total issues, missing, review and items.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public interface IIssueStatisticModel
{
    int TotalIssues { get; }

    int TotalMissing { get; }

    int TotalReview { get; }

    int TotalItems { get; }
}

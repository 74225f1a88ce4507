/*
 * Turns issue counts into a completion percentage: the share of items that are not missing,
 * rounded half up. For example, 8 items with 3 missing gives 5 of 8, which is 62.5 and becomes 63.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

internal static class StatisticHelpers
{
    public static int? CalculateCompletedPercent(IIssueStatisticModel model)
    {
        if (model.TotalItems == 0)
        {
            // With no items, the result is 100 when issues exist and null otherwise.
            return model.TotalIssues > 0 ? 100 : null;
        }

        int totalMissingOrFixed = model.TotalItems > model.TotalMissing
            ? model.TotalItems - model.TotalMissing
            : 0;

        // Math.Round + awayFromZero for ties matching "round half up" instead of banker's rounding.
        var rawPercent = (int)Math.Round((decimal)100 * totalMissingOrFixed / model.TotalItems, 0,
                               MidpointRounding.AwayFromZero);
        return rawPercent switch
        {
            > 100 => 100,
            < 0 => 0,
            _ => rawPercent
        };
    }
}

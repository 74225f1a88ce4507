/*
 * Builds SQL expression strings by plain interpolation, so arguments are column names or
 * expressions, never values.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public static class SqlMetrics
{
    /// <summary>
    /// Unflagged rows add 0 to Sum but are NULL in Avg, so AVG ignores them.
    /// </summary>
    public static string Sum(string column, string flag)
        => $"SUM(CASE WHEN {flag} = 1 THEN {column} ELSE 0 END)";
    public static string Avg(string column, string flag)
        => $"AVG(CASE WHEN {flag} = 1 THEN {column} END)";

    /// <summary>
    /// Zero or NULL impressions give 0; the 1.0 factor forces decimal division, so 3 clicks over 40
    /// impressions gives 0.075 rather than 0.
    /// </summary>
    public static string Ctr(string clicks, string impressions)
        => $@"
CASE 
    WHEN {impressions} IS NULL OR {impressions} = 0 THEN 0
    ELSE ({clicks} * 1.0) / {impressions}
END";

    public static string CtrConditional(string clicks, string impressions, string flag)
    {
        string sumClicks = Sum(clicks, flag);
        string sumImpressions = Sum(impressions, flag);

        return Ctr(sumClicks, sumImpressions);
    }

    public static string Diff(string current, string previous)
        => $"({current} - {previous})";

    /// <summary>
    /// Subtracts current from previous, so going from 8 to 5 gives 3.
    /// </summary>
    public static string ReverseDiff(string current, string previous)
        => $"({previous} - {current})";

}

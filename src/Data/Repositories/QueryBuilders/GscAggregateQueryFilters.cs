/*
 * Shared helpers for aggregate search-analytics queries. One escapes text for LIKE patterns, and
 * the others add click, impression and CTR bounds as parameters and as WHERE predicates on column
 * expressions supplied by the caller. AddParameters and AddWhere use the same parameter names, so
 * both must be given the same options.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal static class GscAggregateQueryFilters
{
    /// <summary>
    /// The backslash is doubled first so the escapes added next are not escaped again; for example,
    /// 50%_off becomes 50\%\_off. The escaped characters are treated as literals only in a LIKE
    /// that declares backslash as its ESCAPE character.
    /// </summary>
    public static string EscapeLike(string value) => value
    .Replace("\\", "\\\\")
    .Replace("%", "\\%")
    .Replace("_", "\\_")
    .Replace("[", "\\[");

    public static void AddParameters(Dictionary<string, object> parameters, GscAggregateQueryOptions? options, decimal ctrScale)
    {
        if (options is null)
        {
            return;
        }

        // Every key is written, with null for unset bounds, while AddWhere references only the
        // bounds that are set.
        parameters["MinimumClicks"] = options.MinimumClicks;
        parameters["MaximumClicks"] = options.MaximumClicks;
        parameters["MinimumImpressions"] = options.MinimumImpressions;
        parameters["MaximumImpressions"] = options.MaximumImpressions;
        parameters["ClicksEqual"] = options.ClicksEqual;
        // CTR bounds are multiplied by ctrScale to match the stored CTR unit, so a MinimumCtr of
        // 0.05 with a ctrScale of 100 becomes 5.
        parameters["MinimumCtr"] = options.MinimumCtr.HasValue ? options.MinimumCtr.Value * ctrScale : null;
        parameters["MaximumCtr"] = options.MaximumCtr.HasValue ? options.MaximumCtr.Value * ctrScale : null;
    }

    public static void AddWhere(List<string> where, GscAggregateQueryOptions options, string clicks, string impressions, string ctr)
    {
        // Each predicate is added only when its bound has a value. Unlike AddParameters, this
        // method requires options to be non-null.
        if (options.MinimumClicks.HasValue)
        {
            where.Add(clicks + " >= @MinimumClicks");
        }
        if (options.MaximumClicks.HasValue)
        {
            where.Add(clicks + " <= @MaximumClicks");
        }
        if (options.ClicksEqual.HasValue)
        {
            where.Add(clicks + " = @ClicksEqual");
        }

        if (options.MinimumImpressions.HasValue)
        {
            where.Add(impressions + " >= @MinimumImpressions");
        }
        if (options.MaximumImpressions.HasValue)
        {
            where.Add(impressions + " <= @MaximumImpressions");
        }

        if (options.MinimumCtr.HasValue)
        {
            where.Add(ctr + " >= @MinimumCtr");
        }
        if (options.MaximumCtr.HasValue)
        {
            where.Add(ctr + " <= @MaximumCtr");
        }
    }
}

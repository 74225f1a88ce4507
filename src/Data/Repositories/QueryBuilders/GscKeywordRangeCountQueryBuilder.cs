/*
 * Builds one query that counts distinct keywords for each of several date ranges from daily data,
 * optionally for one page. A DateRanges CTE turns the ranges into rows, FilteredPK narrows the
 * daily rows to the site and the overall span, and a LEFT JOIN counts keywords per range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;

internal class GscKeywordRangeCountQueryBuilder
{
    public (string QueryString, Dictionary<string, object> Parameters) Build(
        Guid siteMappingId,
        Guid? gscPageId,
        List<DateRange> ranges)
    {
        Dictionary<string, object> parameters = new()
        {
            ["SiteMappingId"] = siteMappingId
        };

        // Each range gets its own numbered parameters; for two ranges these are FromDate0,
        // ToDate0, FromDate1 and ToDate1.
        for (int i = 0; i < ranges.Count; i++)
        {
            parameters[$"FromDate{i}"] = ranges[i].FromDate;
            parameters[$"ToDate{i}"] = ranges[i].ToDate;
        }

        // Min and Max throw InvalidOperationException on an empty list, so at least one range is
        // required. The overall span lets FilteredPK drop rows that no range can use.
        DateTime minDate = ranges.Min(r => r.FromDate);
        DateTime maxDate = ranges.Max(r => r.ToDate);

        parameters["minDate"] = minDate;
        parameters["maxDate"] = maxDate;

        if (gscPageId != null)
            parameters["GscPageId"] = gscPageId;

        CteQueryBuilder cteBuilder = new();

        List<string> rangesValuesSelects = [];
        for (int i = 0; i < ranges.Count; i++)
        {
            rangesValuesSelects.Add(
                $"SELECT @FromDate{i} AS FromDate, " +
                $"@ToDate{i} AS ToDate, {i} AS RangeIndex");
        }

        // Ranges may overlap, and each is counted on its own. RangeIndex keeps the output in the
        // order of the list.
        _ = cteBuilder.Add("DateRanges", string.Join("\nUNION ALL\n", rangesValuesSelects));

        System.Text.StringBuilder filteredBuilder = new();
        filteredBuilder.AppendLine("SELECT");
        filteredBuilder.AppendLine("    pk.GscKeywordId,");
        filteredBuilder.AppendLine("    pk.Date");
        filteredBuilder.AppendLine("FROM tblDorvatixAiToolsGscPageKeyword pk");
        filteredBuilder.AppendLine("INNER JOIN tblDorvatixAiToolsGscPage p ON p.Id = pk.GscPageId");
        filteredBuilder.AppendLine("WHERE");
        filteredBuilder.AppendLine("    p.SiteMappingId = @SiteMappingId");
        filteredBuilder.AppendLine("    AND pk.Date BETWEEN @minDate AND @maxDate");
        filteredBuilder.AppendLine("    AND pk.GscKeywordId IS NOT NULL");

        if (gscPageId != null)
            filteredBuilder.AppendLine("    AND pk.GscPageId = @GscPageId");

        _ = cteBuilder.Add("FilteredPK", filteredBuilder.ToString());

        // The LEFT JOIN keeps ranges that have no data, and COUNT(DISTINCT) ignores the NULL
        // keyword so those ranges report 0. A keyword found on several pages counts once per
        // range.
        string queryString = @"
SELECT
    r.RangeIndex,
    r.FromDate,
    r.ToDate,
    COUNT(DISTINCT pk.GscKeywordId) AS Keywords
FROM DateRanges r
LEFT JOIN FilteredPK pk
    ON pk.Date BETWEEN r.FromDate AND r.ToDate
GROUP BY
    r.RangeIndex,
    r.FromDate,
    r.ToDate
ORDER BY
    r.RangeIndex
";

        return (cteBuilder.Build(queryString), parameters);
    }
}

/*
 * Shapes the live breakdown payload: the dimension split on, which defaults to country, and the
 * metric counted, which defaults to activeUsers. It also carries a total, a HasMore flag and
 * per-value items, each with a key, a label, a count and an optional share.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class PageGa4LiveBreakdownModel : PageGa4ResponseModel
{
    public string Dimension { get; set; } = "country";

    public PageGa4Section<PageGa4LiveBreakdownValueModel> Breakdown { get; set; } = new();
}

public class PageGa4LiveBreakdownValueModel
{
    public string Metric { get; set; } = "activeUsers";

    public long Total { get; set; }

    public bool HasMore { get; set; }

    public IEnumerable<PageGa4LiveBreakdownItemModel> Items { get; set; } = [];
}

public class PageGa4LiveBreakdownItemModel
{
    public string Key { get; set; } = string.Empty;

    public string Label { get; set; } = string.Empty;

    public long Value { get; set; }

    public decimal? Share { get; set; }
}

/*
 * Shapes the live trend payload for a page: a section of points, each pairing a MinutesAgo offset
 * with active-user, event and page-view counts, on top of the fields inherited from
 * PageGa4ResponseModel.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class PageGa4LiveTrendModel : PageGa4ResponseModel
{
    public PageGa4Section<PageGa4LiveTrendValueModel> Trend { get; set; } = new();
}

public class PageGa4LiveTrendValueModel
{
    public IEnumerable<PageGa4LiveTrendPointModel> Points { get; set; } = [];
}

public class PageGa4LiveTrendPointModel
{
    public int MinutesAgo { get; set; }

    public long ActiveUsers { get; set; }

    public long EventCount { get; set; }

    public long PageViews { get; set; }
}

/*
 * Holds the inputs and responses for a page's Google Analytics events, clicked links and
 * downloads. Each input extends GetPageGa4Input with a Limit that defaults to 5. Items and
 * responses pair a current-period count with a nullable previous-period count, and responses add
 * totals on top of the listed items.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class GetPageContentEventsInput : GetPageGa4Input
{
    /// <summary>
    /// OnlyKeyEvent defaults to true, so callers get key events unless they set it false. Event
    /// limits reach 50000, while links and downloads stop at 20.
    /// </summary>
    public bool OnlyKeyEvent { get; set; } = true;

    [Range(1, 50000)]
    public int Limit { get; set; } = 5;
}

public class GetPageContentLinksInput : GetPageGa4Input
{
    [Range(1, 20)]
    public int Limit { get; set; } = 5;
}

public class GetPageContentDownloadsInput : GetPageGa4Input
{
    [Range(1, 20)]
    public int Limit { get; set; } = 5;
}

public class PageGa4ContentEventItemModel
{
    public string EventName { get; set; } = string.Empty;

    public long CurrentCount { get; set; }

    public long? PreviousCount { get; set; }
}

public class PageGa4ContentLinkItemModel
{
    public string Url { get; set; } = string.Empty;

    public long CurrentClicks { get; set; }

    public long? PreviousClicks { get; set; }
}

public class PageGa4ContentDownloadItemModel
{
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// Url is nullable, while FileName defaults to empty, so a download item always has a name
    /// string.
    /// </summary>
    public string? Url { get; set; }

    public long CurrentDownloads { get; set; }

    public long? PreviousDownloads { get; set; }
}

public class GetPageGa4ContentOverviewResponse : ResultDataResponse<PageGa4ContentOverviewModel>;

public class GetPageGa4ContentEventsResponse : GoogleAnalyticsListResponse<PageGa4ContentEventItemModel>
{
    public bool OnlyKeyEvent { get; set; }

    public long CurrentTotalCount { get; set; }

    public long? PreviousTotalCount { get; set; }

    /// <summary>
    /// CountMetric defaults to "keyEvents" unless it is set.
    /// </summary>
    public string CountMetric { get; set; } = "keyEvents";
}

public class GetPageGa4ContentLinksResponse : GoogleAnalyticsListResponse<PageGa4ContentLinkItemModel>
{
    public long CurrentTotalClicks { get; set; }

    public long? PreviousTotalClicks { get; set; }
}

public class GetPageGa4ContentDownloadsResponse : GoogleAnalyticsListResponse<PageGa4ContentDownloadItemModel>
{
    public long CurrentTotalDownloads { get; set; }

    public long? PreviousTotalDownloads { get; set; }
}

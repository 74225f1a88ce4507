/*
 * Search Console aggregate figures for one keyword, identified by id and text.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;

public class GscKeywordAggregate : GscAggregateBase
{
    public Guid GscKeywordId { get; set; }

    public string Keyword { get; set; } = string.Empty;
}

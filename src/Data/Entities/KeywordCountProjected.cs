/*
 * Number of keywords within one FromDate to ToDate range; RangeIndex orders the ranges.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class KeywordCountProjected
{
    public int RangeIndex { get; set; }

    public DateTime FromDate { get; set; }

    public DateTime ToDate { get; set; }
    public int Keywords { get; set; }
}

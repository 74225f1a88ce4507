/*
 * Describes one Search Analytics query: the identity and site to use, the date span, paging, data
 * state and the dimensions to group by. Dimensions always points at one of four preset lists, and
 * GetDimensionIndex reports a dimension's position in the current one.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

public class GetSearchAnalyticsInput
{
    internal const string Date = "date";
    internal const string Query = "query";
    internal const string Page = "page";

    /// <summary>
    /// DataState accepts only these values, matched case-sensitively.
    /// </summary>
    internal static readonly string[] DataStateValues = ["all", "final", "hourly_all"];

    internal static readonly List<string> DimensionsForPageKeywordByDate = [Date, Query, Page];
    internal static readonly List<string> DimensionsForPageKeyword = [Query, Page];
    internal static readonly List<string> DimensionsForPage = [Page];
    internal static readonly List<string> DimensionsForPageByDate = [Date, Page];

    /// <summary>
    /// Defaults to date, query and page. The presets are shared static lists assigned without
    /// copying, so changing Dimensions in place changes it for every input.
    /// </summary>
    public List<string> Dimensions { get; private set; } = DimensionsForPageKeywordByDate;

    private string _dataState = "all";

    [Required]
    [NotNull]
    public string UserId { get; set; } = null!;

    [Required]
    [NotNull]
    public string Email { get; set; } = null!;

    [Required]
    [NotNull]
    public string SiteUrl { get; set; } = null!;

    [Required]
    [NotNull]
    public DateTime? StartDate { get; set; }

    [Required]
    [NotNull]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// If this is set to null, the service falls back to the same 25000.
    /// </summary>
    public int? RowLimit { get; set; } = 25000;
    public int? StartRow { get; set; }

    public string DataState
    {
        get => _dataState;
        set
        {
            if (!DataStateValues.Contains(value))
            {
                throw new ArgumentException("Invalid value");
            }

            _dataState = value;
        }
    }

    /// <summary>
    /// Returns the dimension's position in the current list, or null if it is absent. Under the
    /// default list "page" gives 2, under DimensionsForPage it gives 0, and "query" there gives
    /// null.
    /// </summary>
    internal int? GetDimensionIndex(string dimension)
    {
        if (!Dimensions.Contains(dimension))
        {
            return null;
        }

        return Dimensions.IndexOf(dimension);
    }

    public void SetDimensionsForPageKeywordByDate()
    {
        Dimensions = DimensionsForPageKeywordByDate;
    }

    public void SetDimensionsForPageKeyword()
    {
        Dimensions = DimensionsForPageKeyword;
    }

    public void SetDimensionsForPage()
    {
        Dimensions = DimensionsForPage;
    }

    public void SetDimensionsForPageByDate()
    {
        Dimensions = DimensionsForPageByDate;
    }
}

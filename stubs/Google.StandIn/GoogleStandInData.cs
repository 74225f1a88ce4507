// Stand-in for Google's servers (Analytics Data/Admin and Search Console): the local data file the
// stand-in client libraries compute their answers from. The file is google-data.json beside this
// assembly, or the path in the GOOGLE_STANDIN_DATA environment variable (or GoogleStandInData.FilePath).
// It is read again when it changes on disk.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Google.StandIn;

public sealed class GoogleStandInData
{
    public const string FilePathVariable = "GOOGLE_STANDIN_DATA";

    private static readonly object _sync = new();
    private static (string Path, DateTime Stamp, GoogleStandInData Data)? _cache;

    /// <summary>Overrides the environment variable and the default file when set.</summary>
    public static string? FilePath { get; set; }

    public AnalyticsData Analytics { get; set; } = new();
    public SearchConsoleData SearchConsole { get; set; } = new();

    public static string ResolvePath()
    {
        var fromVariable = Environment.GetEnvironmentVariable(FilePathVariable);
        return FilePath
            ?? (string.IsNullOrWhiteSpace(fromVariable) ? Path.Combine(AppContext.BaseDirectory, "google-data.json") : fromVariable);
    }

    public static GoogleStandInData Load()
    {
        var path = ResolvePath();
        var stamp = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        lock (_sync)
        {
            if (_cache is { } cached && cached.Path == path && cached.Stamp == stamp)
            {
                return cached.Data;
            }

            // A missing file is an empty Google account: no properties, no sites, no rows.
            var data = stamp == DateTime.MinValue
                ? new GoogleStandInData()
                : JsonSerializer.Deserialize<GoogleStandInData>(File.ReadAllText(path), JsonOptions) ?? new GoogleStandInData();
            _cache = (path, stamp, data);
            return data;
        }
    }

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };
}

public sealed class AnalyticsData
{
    public List<AnalyticsAccount> Accounts { get; set; } = new();
    public QuotaLimits Quota { get; set; } = new();

    /// <summary>Report rows: string columns are dimensions, number columns metrics (see DataRow).</summary>
    public List<Dictionary<string, JsonElement>> Rows { get; set; } = new();

    /// <summary>Realtime rows: like Rows, with a minutesAgo column instead of a date.</summary>
    public List<Dictionary<string, JsonElement>> RealtimeRows { get; set; } = new();

    [JsonIgnore]
    public IReadOnlyList<DataRow> ReportRows => _reportRows ??= Rows.Select(DataRow.Parse).ToList();

    [JsonIgnore]
    public IReadOnlyList<DataRow> RealtimeReportRows => _realtimeRows ??= RealtimeRows.Select(DataRow.Parse).ToList();

    private List<DataRow>? _reportRows;
    private List<DataRow>? _realtimeRows;

    /// <summary>Finds a property by "properties/N" or "N" across all accounts.</summary>
    public AnalyticsProperty? FindProperty(string property)
    {
        var id = property.StartsWith("properties/", StringComparison.Ordinal) ? property["properties/".Length..] : property;
        return Accounts.SelectMany(account => account.Properties).FirstOrDefault(p => p.Id == id);
    }
}

public sealed class QuotaLimits
{
    public int TokensPerDay { get; set; } = 200000;
    public int TokensPerHour { get; set; } = 40000;
    public int TokensPerProjectPerHour { get; set; } = 14000;
    public int ConcurrentRequests { get; set; } = 10;
    public int ServerErrorsPerProjectPerHour { get; set; } = 10;
    public int PotentiallyThresholdedRequestsPerHour { get; set; } = 120;
}

public sealed class AnalyticsAccount
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public List<AnalyticsProperty> Properties { get; set; } = new();
}

public sealed class AnalyticsProperty
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string TimeZone { get; set; } = "Etc/UTC";
    public string CurrencyCode { get; set; } = "USD";
    public string PropertyType { get; set; } = "Ordinary";
    public List<AnalyticsDataStream> DataStreams { get; set; } = new();
    public List<string> KeyEvents { get; set; } = new();

    /// <summary>"Today" in the property's time zone, as Google reports it.</summary>
    public DateOnly Today(DateTime utcNow) => DateOnly.FromDateTime(ToLocal(utcNow));

    public DateTime ToLocal(DateTime utcNow)
    {
        try
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utcNow, TimeZoneInfo.FindSystemTimeZoneById(TimeZone));
        }
        catch (Exception exception) when (exception is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return utcNow;
        }
    }
}

public sealed class AnalyticsDataStream
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    /// <summary>WebDataStream, AndroidAppDataStream or IosAppDataStream.</summary>
    public string Type { get; set; } = "WebDataStream";
    public string DefaultUri { get; set; } = "";
    public string MeasurementId { get; set; } = "";
}

public sealed class SearchConsoleData
{
    public List<SearchConsoleSite> Sites { get; set; } = new();

    /// <summary>Rows with date (daysAgo), query and page (a path, or a full URL) and the metrics
    /// clicks, impressions and position; an optional siteUrl column ties a row to one site.</summary>
    public List<Dictionary<string, JsonElement>> Rows { get; set; } = new();

    [JsonIgnore]
    public IReadOnlyList<DataRow> DataRows => _rows ??= Rows.Select(DataRow.Parse).ToList();

    private List<DataRow>? _rows;
}

public sealed class SearchConsoleSite
{
    public string SiteUrl { get; set; } = "";
    public string PermissionLevel { get; set; } = "siteOwner";
}

/// <summary>
/// One row of the data file. Columns: "daysAgo" (number of days before today) or "date"
/// ("yyyy-MM-dd") give the row's date; "minutesAgo" (realtime rows) its minute; "firstSessionDaysAgo"
/// the first-session date of the users it counts (default: the row's date). Other string columns
/// are dimension values, other number columns metric values.
/// </summary>
public sealed class DataRow
{
    public int? DaysAgo { get; init; }
    public DateOnly? FixedDate { get; init; }
    public int? FirstSessionDaysAgo { get; init; }
    public int MinutesAgo { get; init; }
    public Dictionary<string, string> Dimensions { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, double> Metrics { get; } = new(StringComparer.Ordinal);

    public DateOnly Date(DateOnly today) => FixedDate ?? today.AddDays(-(DaysAgo ?? 0));

    public DateOnly FirstSessionDate(DateOnly today) =>
        FirstSessionDaysAgo is { } days ? today.AddDays(-days) : Date(today);

    public static DataRow Parse(Dictionary<string, JsonElement> columns)
    {
        int? daysAgo = null, firstSessionDaysAgo = null;
        DateOnly? fixedDate = null;
        var minutesAgo = 0;
        var row = new Dictionary<string, JsonElement>(columns);
        if (row.Remove("daysAgo", out var days)) daysAgo = days.GetInt32();
        if (row.Remove("firstSessionDaysAgo", out var firstDays)) firstSessionDaysAgo = firstDays.GetInt32();
        if (row.Remove("minutesAgo", out var minutes)) minutesAgo = minutes.ValueKind == JsonValueKind.Number ? minutes.GetInt32() : int.Parse(minutes.GetString()!, CultureInfo.InvariantCulture);
        if (row.Remove("date", out var date)) fixedDate = DateOnly.Parse(date.GetString()!, CultureInfo.InvariantCulture);

        var result = new DataRow { DaysAgo = daysAgo, FixedDate = fixedDate, FirstSessionDaysAgo = firstSessionDaysAgo, MinutesAgo = minutesAgo };
        foreach (var (name, value) in row)
        {
            if (value.ValueKind == JsonValueKind.Number)
            {
                result.Metrics[name] = value.GetDouble();
            }
            else if (value.ValueKind == JsonValueKind.String)
            {
                result.Dimensions[name] = value.GetString()!;
            }
        }

        return result;
    }
}

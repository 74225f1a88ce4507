// Stand-in for the resource messages of Google.Analytics.Admin.V1Beta (the GA4 Admin API client
// library, not served here): plain classes with the fields a caller reads, resource names in the
// real form ("accounts/N", "properties/N", "properties/N/dataStreams/M", "properties/N/keyEvents/E").

namespace Google.Analytics.Admin.V1Beta;

public sealed class Account
{
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
}

public sealed class Property
{
    public string Name { get; set; } = "";
    public string Parent { get; set; } = "";
    public string Account { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string TimeZone { get; set; } = "";
    public string CurrencyCode { get; set; } = "";
    public PropertyType PropertyType { get; set; }
}

public enum PropertyType
{
    Unspecified = 0,
    Ordinary = 1,
}

public sealed class DataStream
{
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public Types.DataStreamType Type { get; set; }
    public Types.WebStreamData? WebStreamData { get; set; }

    public static class Types
    {
        public enum DataStreamType
        {
            Unspecified = 0,
            WebDataStream = 1,
            AndroidAppDataStream = 2,
        }

        public sealed class WebStreamData
        {
            public string MeasurementId { get; set; } = "";
            public string DefaultUri { get; set; } = "";
        }
    }
}

public sealed class KeyEvent
{
    public string Name { get; set; } = "";
    public string EventName { get; set; } = "";
}

public sealed class ListAccountsRequest
{
}

public sealed class ListPropertiesRequest
{
    /// <summary>"parent:accounts/N" (the only form the stand-in reads).</summary>
    public string Filter { get; set; } = "";
}

public sealed class GetPropertyRequest
{
    public string Name { get; set; } = "";
}

public sealed class ListDataStreamsRequest
{
    public string Parent { get; set; } = "";
}

public sealed class ListKeyEventsRequest
{
    public string Parent { get; set; } = "";
}

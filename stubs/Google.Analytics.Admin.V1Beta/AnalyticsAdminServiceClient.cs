// Stand-in for AnalyticsAdminServiceClient and its builder from Google.Analytics.Admin.V1Beta (the GA4
// Admin API client library, not served here). Google's servers are a stand-in too: accounts,
// properties, data streams and key events come from the local data file
// (Google.StandIn.GoogleStandInData). The list calls return IAsyncEnumerable of the resources, as the
// real paged results enumerate. A credential whose access token is "expired" is answered with
// StatusCode.Unauthenticated, as the real servers do.
using System.Runtime.CompilerServices;
using Google.Apis.Auth.OAuth2;
using Google.StandIn;
using Grpc.Core;

namespace Google.Analytics.Admin.V1Beta;

/// <summary>
/// Serves the Admin reads from the shared analytics data. The builder passes its credential to the
/// client, and each list or get call first checks that credential through GoogleSignIn before any
/// data is read. Accounts, properties, data streams and key events are then mapped to resource
/// names. An account or property that is not found ends in PermissionDenied.
/// </summary>
public sealed class AnalyticsAdminServiceClientBuilder
{
    public ICredential? Credential { get; set; }

    /// <summary>
    /// With no Credential set, this stub throws. The real builder instead falls back to Application
    /// Default Credentials.
    /// </summary>
    public AnalyticsAdminServiceClient Build() =>
        new(Credential ?? throw new InvalidOperationException("The Application Default Credentials are not available; set Credential."));

    public Task<AnalyticsAdminServiceClient> BuildAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(Build());
}

public class AnalyticsAdminServiceClient
{
    /// <summary>[0] edit, [1] read-only, as in the real library.</summary>
    public static IReadOnlyList<string> DefaultScopes { get; } = new[]
    {
        "https://www.googleapis.com/auth/analytics.edit",
        "https://www.googleapis.com/auth/analytics.readonly",
    };

    private readonly ICredential? _credential;

    internal AnalyticsAdminServiceClient(ICredential credential) => _credential = credential;

    public virtual async IAsyncEnumerable<Account> ListAccountsAsync(ListAccountsRequest? request = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var data = await SignInAsync(cancellationToken);
        foreach (var account in data.Accounts)
        {
            yield return new Account { Name = $"accounts/{account.Id}", DisplayName = account.DisplayName };
        }
    }

    public virtual async IAsyncEnumerable<Property> ListPropertiesAsync(ListPropertiesRequest request, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var data = await SignInAsync(cancellationToken);
        const string prefix = "parent:accounts/";
        if (!request.Filter.StartsWith(prefix, StringComparison.Ordinal))
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "Filter must be of the form parent:accounts/{account}."));
        }

        var accountId = request.Filter[prefix.Length..];
        var account = data.Accounts.FirstOrDefault(a => a.Id == accountId)
            ?? throw new RpcException(new Status(StatusCode.PermissionDenied, $"The caller does not have permission on accounts/{accountId}."));
        foreach (var property in account.Properties)
        {
            yield return ToProperty(account, property);
        }
    }

    public virtual async Task<Property> GetPropertyAsync(GetPropertyRequest request, CancellationToken cancellationToken = default)
    {
        var data = await SignInAsync(cancellationToken);
        var (account, property) = Find(data, request.Name);
        return ToProperty(account, property);
    }

    public virtual async IAsyncEnumerable<DataStream> ListDataStreamsAsync(ListDataStreamsRequest request, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var data = await SignInAsync(cancellationToken);
        var (_, property) = Find(data, request.Parent);
        foreach (var stream in property.DataStreams)
        {
            var type = Enum.TryParse<DataStream.Types.DataStreamType>(stream.Type, true, out var parsed) ? parsed : DataStream.Types.DataStreamType.Unspecified;
            yield return new DataStream
            {
                Name = $"properties/{property.Id}/dataStreams/{stream.Id}",
                DisplayName = stream.DisplayName,
                Type = type,
                WebStreamData = type == DataStream.Types.DataStreamType.WebDataStream
                    ? new DataStream.Types.WebStreamData { DefaultUri = stream.DefaultUri, MeasurementId = stream.MeasurementId }
                    : null,
            };
        }
    }

    public virtual async IAsyncEnumerable<KeyEvent> ListKeyEventsAsync(ListKeyEventsRequest request, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var data = await SignInAsync(cancellationToken);
        var (_, property) = Find(data, request.Parent);
        for (var i = 0; i < property.KeyEvents.Count; i++)
        {
            // Key-event ids here are list positions counting from 1, unlike the server-assigned
            // ids of the real API, so reordering the data file's list renames them.
            yield return new KeyEvent { Name = $"properties/{property.Id}/keyEvents/{i + 1}", EventName = property.KeyEvents[i] };
        }
    }

    private async Task<AnalyticsData> SignInAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!await GoogleSignIn.IsAcceptedAsync(_credential, cancellationToken))
        {
            throw new RpcException(new Status(StatusCode.Unauthenticated, "Request had invalid authentication credentials. Expected OAuth 2 access token, login cookie or other valid authentication credential."));
        }

        return GoogleStandInData.Load().Analytics;
    }

    private static (AnalyticsAccount Account, AnalyticsProperty Property) Find(AnalyticsData data, string name)
    {
        var id = name.StartsWith("properties/", StringComparison.Ordinal) ? name["properties/".Length..] : name;
        foreach (var account in data.Accounts)
        {
            if (account.Properties.FirstOrDefault(p => p.Id == id) is { } property)
            {
                return (account, property);
            }
        }

        throw new RpcException(new Status(StatusCode.PermissionDenied, $"The caller does not have permission on {name}."));
    }

    private static Property ToProperty(AnalyticsAccount account, AnalyticsProperty property) => new()
    {
        Name = $"properties/{property.Id}",
        Parent = $"accounts/{account.Id}",
        Account = $"accounts/{account.Id}",
        DisplayName = property.DisplayName,
        TimeZone = property.TimeZone,
        CurrencyCode = property.CurrencyCode,
        PropertyType = ParsePropertyType(property.PropertyType),
    };

    private static PropertyType ParsePropertyType(string value) =>
        Enum.TryParse<PropertyType>(value, true, out var parsed) ? parsed : PropertyType.Ordinary;
}

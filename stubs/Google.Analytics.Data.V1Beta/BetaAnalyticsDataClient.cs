// Stand-in for BetaAnalyticsDataClient and its builder from Google.Analytics.Data.V1Beta (the GA4 Data
// API client library, not served here). Google's servers are a stand-in too: each report is computed
// by ReportEngine from the local data file (Google.StandIn.GoogleStandInData). A credential whose
// access token is "expired" is answered with StatusCode.Unauthenticated, as the real servers do.
using Google.Apis.Auth.OAuth2;
using Google.StandIn;
using Grpc.Core;

namespace Google.Analytics.Data.V1Beta;

public sealed class BetaAnalyticsDataClientBuilder
{
    public ICredential? Credential { get; set; }

    /// <summary>
    /// A null Credential throws here, while the real builder falls back to the Application Default
    /// Credentials found in the environment.
    /// </summary>
    public BetaAnalyticsDataClient Build() =>
        new(Credential ?? throw new InvalidOperationException("The Application Default Credentials are not available; set Credential."));

    public Task<BetaAnalyticsDataClient> BuildAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(Build());
}

public class BetaAnalyticsDataClient
{
    private readonly ICredential? _credential;

    /// <summary>For test doubles.</summary>
    protected BetaAnalyticsDataClient()
    {
    }

    internal BetaAnalyticsDataClient(ICredential credential) => _credential = credential;

    public virtual async Task<RunReportResponse> RunReportAsync(RunReportRequest request, CancellationToken cancellationToken = default)
    {
        var engine = await SignInAsync(request.Property, cancellationToken);
        return engine.RunReport(request);
    }

    public virtual async Task<RunRealtimeReportResponse> RunRealtimeReportAsync(RunRealtimeReportRequest request, CancellationToken cancellationToken = default)
    {
        var engine = await SignInAsync(request.Property, cancellationToken);
        return engine.RunRealtimeReport(request);
    }

    public virtual async Task<RunPivotReportResponse> RunPivotReportAsync(RunPivotReportRequest request, CancellationToken cancellationToken = default)
    {
        var engine = await SignInAsync(request.Property, cancellationToken);
        return engine.RunPivotReport(request);
    }

    public virtual async Task<BatchRunReportsResponse> BatchRunReportsAsync(BatchRunReportsRequest request, CancellationToken cancellationToken = default)
    {
        var engine = await SignInAsync(request.Property, cancellationToken);
        if (request.Requests.Count > 5)
        {
            throw new RpcException(new Status(StatusCode.InvalidArgument, "A batch holds at most 5 requests."));
        }

        var response = new BatchRunReportsResponse { Kind = "analyticsData#batchRunReports" };
        foreach (var report in request.Requests)
        {
            if (!string.IsNullOrEmpty(report.Property) && report.Property != request.Property)
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, "Each request's property must match the batch's property."));
            }

            response.Reports.Add(engine.RunReport(report));
        }

        return response;
    }

    private async Task<ReportEngine> SignInAsync(string property, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!await GoogleSignIn.IsAcceptedAsync(_credential, cancellationToken))
        {
            throw new RpcException(new Status(StatusCode.Unauthenticated, "Request had invalid authentication credentials. Expected OAuth 2 access token, login cookie or other valid authentication credential."));
        }

        var data = GoogleStandInData.Load();
        var found = data.Analytics.FindProperty(property ?? "")
            ?? throw new RpcException(new Status(StatusCode.PermissionDenied, $"User does not have sufficient permissions for this property. Property: {property}."));
        return new ReportEngine(data.Analytics, found, DateTime.UtcNow);
    }
}

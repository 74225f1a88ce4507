/*
 * Runs one Search Analytics query for a site and wraps the outcome in a Result instead of throwing
 * for API errors. The UseOAuth option chooses the credential: the user's stored connection for
 * input.Email, or a configured service account whose client email matches it. Rows and
 * incomplete-data metadata are copied into a GetSearchAnalyticsModel. A 403 yields a
 * not-authorized message, a 401 under OAuth triggers one refresh and retry, and any other failure
 * yields a generic fetch-failed message.
 */
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Apis.SearchConsole.v1;
using Google.Apis.SearchConsole.v1.Data;
using System.Net;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

internal class GoogleSearchAnalyticService : GoogleServiceBase, IGoogleSearchAnalyticService
{
    private const int _maxRowLimit = 25000;
    private readonly DorvatixOptions _options;
    private readonly IGoogleConnectionService _googleConnectionService;
    private readonly IGoogleConnectionLoader _googleConnectionLoader;
    private readonly IGoogleServiceAccountLoader _serviceAccountLoader;
    private readonly IGoogleSearchConsoleServiceFactory _googleSearchConsoleServiceFactory;
    private readonly ILocalizationService _localizationService;

    public GoogleSearchAnalyticService
    (
        DorvatixOptions options,
        AiAssistantHttpClientFactory httpClientFactory,
        IGoogleConnectionService googleConnectionService,
        IGoogleConnectionLoader googleConnectionLoader,
        IGoogleServiceAccountLoader googleServiceAccountLoader,
        IGoogleSearchConsoleServiceFactory googleSearchConsoleServiceFactory,
        ILocalizationService localizationService
    ) : base(options, httpClientFactory)
    {
        _googleConnectionService = googleConnectionService;
        _googleConnectionLoader = googleConnectionLoader;
        _serviceAccountLoader = googleServiceAccountLoader;
        _googleSearchConsoleServiceFactory = googleSearchConsoleServiceFactory;
        _localizationService = localizationService;

        _options = options;
    }

    public async Task<Result<GetSearchAnalyticsModel>> GetSearchAnalyticsAsync(GetSearchAnalyticsInput input, bool retry, CancellationToken cancellationToken = default)
    {
        var useOAuth = _options.GoogleServices.UseOAuth;
        GoogleConnection? connection = null;
        SearchConsoleService? service;
        if (useOAuth)
        {
            // Loading the connection and creating the client happen outside the try, so exceptions
            // thrown by them reach the caller instead of becoming a failure Result.
            connection = await _googleConnectionLoader.GetAsync(input.UserId, input.Email, cancellationToken);
            if (connection == null)
            {
                return Result<GetSearchAnalyticsModel>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.FailToFetchSearchAnalytics));
            }
            service = _googleSearchConsoleServiceFactory.CreateFromAccessToken(connection.AccessToken);
        }
        else
        {
            // The email is matched against the configured client emails ignoring case. When
            // nothing matches, the call fails before any API request is made.
            var match = _serviceAccountLoader.GetClientEmails()
                .FirstOrDefault(x => input.Email.Equals(x, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(match))
            {
                return Result<GetSearchAnalyticsModel>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.FailToFetchSearchAnalytics));
            }
            // The client is built from input.Email as given, not from the matched entry.
            service = _googleSearchConsoleServiceFactory.CreateFromServiceAccount(input.Email);
        }

        try
        {
            // A caller-supplied RowLimit wins; the constant applies only when RowLimit is null.
            // The value actually used is echoed in the model.
            var rowLimit = input.RowLimit ?? _maxRowLimit;
            var request = new SearchAnalyticsQueryRequest
            {
                StartDate = GoogleAnalyticsDateTimeHelper.FormatGoogleInputDate(input.StartDate),
                EndDate = GoogleAnalyticsDateTimeHelper.FormatGoogleInputDate(input.EndDate),
                Dimensions = input.Dimensions,
                RowLimit = rowLimit,
                StartRow = input.StartRow,
                DataState = input.DataState
            };

            var queryRequest = service.Searchanalytics.Query(request, input.SiteUrl);
            var response = await queryRequest.ExecuteAsync(cancellationToken);

            DateTime? incompleteDate = null;
            DateTimeOffset? incompleteHour = null;
            if (response.Metadata != null)
            {
                // Both values are parsed with the current culture. A missing or unreadable value
                // leaves its field null and does not fail the query.
                incompleteDate = DateTime.TryParse(response.Metadata.FirstIncompleteDate, out var r)
                    ? r
                    : null;
                incompleteHour = DateTimeOffset.TryParse(response.Metadata.FirstIncompleteHour, out var s)
                    ? s
                    : null;
            }

            // When the response has no rows, Rows is null, so it is replaced with an empty list.
            var result = Result<GetSearchAnalyticsModel>.Success(new GetSearchAnalyticsModel
            {
                ResponseAggregationType = response.ResponseAggregationType,
                Rows = response.Rows ?? new List<ApiDataRow>(),
                RowLimit = rowLimit,
                IncompleteDate = incompleteDate,
                IncompleteHour = incompleteHour
            });

            return result;
        }
        catch (global::Google.GoogleApiException ex)
        {
            Logger.Log(Level.Error, ex.Message);

            // A 403 is answered with the not-authorized message and is never retried.
            if (ex.HttpStatusCode == HttpStatusCode.Forbidden)
            {
                return Result<GetSearchAnalyticsModel>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GscNotAuthorizedMessage));
            }

            // The retry applies only in OAuth mode with a loaded connection, and only while retry
            // is true. The recursive call passes false, so at most one refresh and second attempt
            // happen. A non-blank string from the refresh is returned as the failure message. A
            // blank one leads to the second attempt, which loads the connection again.
            if (retry && ex.HttpStatusCode == HttpStatusCode.Unauthorized && useOAuth && connection != null)
            {
                var refreshToken = await _googleConnectionService.RefreshConnectionAsync(connection, cancellationToken);
                if (!string.IsNullOrWhiteSpace(refreshToken))
                {
                    return Result<GetSearchAnalyticsModel>.Failure(refreshToken);
                }
                return await GetSearchAnalyticsAsync(input, false, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message);
        }

        // Reached after any logged error not returned above, such as a 400, a 401 with no retry,
        // or a non-API exception.
        return Result<GetSearchAnalyticsModel>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.FailToFetchSearchAnalytics));
    }
}

/*
 * Sends a page scan to the analyzer service and turns every outcome into one result per requested
 * assessment type. It builds a request from the scan context, posts it to api/Scan and parses the
 * body as an envelope. It then picks batch results or a failed result by checking, in that order,
 * the HTTP status, whether the envelope is present, its success flag and its data. Any error
 * except cancellation becomes failed results, so callers get a dictionary instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Services;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

internal sealed class HttpAssessmentPageScannerClient : IAssessmentPageScannerClient
{
    private readonly IAnalyzerApiClient _analyzerApiClient;
    private readonly ILocalizationService _localizationService;

    public HttpAssessmentPageScannerClient(IAnalyzerApiClient analyzerApiClient, ILocalizationService localizationService)
    {
        _analyzerApiClient = analyzerApiClient;
        _localizationService = localizationService;
    }

    public async Task<IReadOnlyDictionary<AssessmentType, AssessmentPageScanResult>> ScanAsync(
        IReadOnlyCollection<AssessmentType> assessmentTypes,
        AssessmentPageScanContext context,
        CancellationToken cancellationToken = default)
    {
        // Duplicates are removed first, because ToDictionary below would throw on a repeated key;
        // for example, [Seo, Seo, Security] becomes two keys.
        var requestedTypes = assessmentTypes
            .Distinct()
            .ToArray();

        // An empty request sends nothing and returns an empty dictionary.
        if (requestedTypes.Length == 0)
        {
            return new Dictionary<AssessmentType, AssessmentPageScanResult>();
        }

        try
        {
            // Empty site and profile ids are sent as null, and a missing UI language falls back to
            // the localization service.
            var request = new AssessmentPageScanRequest
            {
                ScanId = context.ScanId,
                AssessmentTypes = requestedTypes
                    .Select(type => type.ToString())
                    .ToArray(),
                SiteUrl = context.Site.SiteUrl?.AbsoluteUri,
                SiteDefinitionId = context.Site.Id == Guid.Empty
                    ? null
                    : context.Site.Id.ToString("D"),
                SiteProfileId = context.SiteProfile.Id == Guid.Empty
                    ? null
                    : context.SiteProfile.Id.ToString("D"),
                IssuePageId = context.IssuePageId,
                ContentReference = context.ContentReference.ToString(),
                ContentId = context.ContentId,
                ChangedDate = context.ChangedDate,
                ContentVersion = context.ContentVersion,
                Etag = context.Etag,
                PageName = context.PageName,
                Url = context.PublicUrl,
                Language = context.Language,
                UiLanguage = context.UiLanguage ?? _localizationService.GetUiLanguage(),
                StatusCode = (int)context.FinalStatusCode,
            };

            var response = await _analyzerApiClient.SendAsync(
                HttpMethod.Post,
                "api/Scan",
                request,
                cancellationToken: cancellationToken);

            var body = response.Body;
            // The body is parsed before the status check, so an error response can still supply
            // assessment results or a message.
            var serviceResponse = UnifiedJsonSerializer.TryDeserialize<AssessmentPageScanServiceEnvelope>(body, out var parsed)
                ? parsed
                : null;

            if (!response.IsSuccessStatusCode)
            {
                // Even on a non-success status, assessments found in the body are converted as
                // normal results.
                if (serviceResponse?.Data?.Assessments.Count > 0)
                {
                    return requestedTypes.ToDictionary(
                        type => type,
                        type => AssessmentPageScanResult.FromBatchResponse(type, serviceResponse.Data));
                }

                var errorMessage = GetErrorMessage(body, serviceResponse);

                // Failures are flagged as recorded in the analyzer only when the envelope
                // explicitly says IsSuccess is false; a body that did not parse leaves the flag
                // false.
                return requestedTypes.ToDictionary(
                    type => type,
                    _ => AssessmentPageScanResult.Failed(
                        $"Analyzer Service page scanner returned HTTP {(int)response.StatusCode}: {errorMessage}",
                        serviceResponse?.IsSuccess == false));
            }

            // A success status with an unparseable or null body still fails every requested type.
            if (serviceResponse is null)
            {
                return requestedTypes.ToDictionary(
                    type => type,
                    _ => AssessmentPageScanResult.Failed("Analyzer Service returned an empty page scanner response."));
            }

            // Here the service itself reported the failure, so the result is flagged as recorded
            // in the analyzer.
            if (!serviceResponse.IsSuccess)
            {
                return requestedTypes.ToDictionary(
                    type => type,
                    _ => AssessmentPageScanResult.Failed(
                        serviceResponse.Message ?? "Analyzer Service could not scan the page.",
                        errorRecordedInAnalyzer: true));
            }

            if (serviceResponse.Data is null)
            {
                return requestedTypes.ToDictionary(
                    type => type,
                    _ => AssessmentPageScanResult.Failed("Analyzer Service returned no page scanner data."));
            }

            // Each type looks up its own entry in the batch, and a type the service left out
            // becomes a failed result.
            return requestedTypes.ToDictionary(
                type => type,
                type => AssessmentPageScanResult.FromBatchResponse(type, serviceResponse.Data));
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so that it is not reported as a scan failure.
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception becomes a failed result for every requested type, carrying the
            // exception message.
            return requestedTypes.ToDictionary(
                type => type,
                _ => AssessmentPageScanResult.Failed($"Analyzer Service page scanner failed: {ex.Message}"));
        }
    }

    /// <summary>
    /// Picks the most specific error text: first the envelope message, then the problem-details
    /// Detail or Title, then the raw body, then a fixed fallback. Each of these is trimmed.
    /// </summary>
    private static string GetErrorMessage(
        string body,
        AssessmentPageScanServiceEnvelope serviceResponse)
    {
        if (!string.IsNullOrWhiteSpace(serviceResponse?.Message))
        {
            return serviceResponse.Message.Trim();
        }

        if (UnifiedJsonSerializer.TryDeserialize<AssessmentPageScanProblemDetails>(body, out var problem))
        {
            // Detail wins over Title when both are present.
            var message = problem?.Detail ?? problem?.Title;

            if (!string.IsNullOrWhiteSpace(message))
            {
                return message.Trim();
            }
        }

        return string.IsNullOrWhiteSpace(body)
            ? "The analyzer service returned no error details."
            : body.Trim();
    }
}

/// <summary>
/// Serialized as the POST body, with assessment types sent as enum names such as "Seo".
/// </summary>
internal sealed class AssessmentPageScanRequest
{
    public string ScanId { get; init; }
    public string SiteUrl { get; init; }
    public string SiteDefinitionId { get; init; }
    public string SiteProfileId { get; init; }
    public Guid? IssuePageId { get; init; }
    public string ContentReference { get; init; }
    public string ContentId { get; init; }
    public DateTimeOffset? ChangedDate { get; init; }
    public string ContentVersion { get; init; }
    public string Etag { get; init; }
    public string PageName { get; init; }
    public string UiLanguage { get; init; }
    public string[] AssessmentTypes { get; init; } = [];
    public string Url { get; init; } = string.Empty;
    public string Language { get; init; } = string.Empty;
    public int StatusCode { get; init; }
}

/// <summary>
/// The service's reply wrapper: a success flag, an optional message and the batch data.
/// </summary>
internal sealed class AssessmentPageScanServiceEnvelope
{
    public AssessmentPageScanBatchResponse Data { get; init; }

    public bool IsSuccess { get; init; }

    public string Message { get; init; }
}

internal sealed class AssessmentPageScanProblemDetails
{
    public string Title { get; init; }

    public string Detail { get; init; }
}

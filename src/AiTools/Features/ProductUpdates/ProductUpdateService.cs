/*
 * Reads the add-on's release notes from the integration API (api/integrations/ProductUpdates),
 * telling it the installed package version. The body is a ProductUpdateEnvelope; its Data and
 * message are passed on, and a failed call keeps the remote status code (503 when the service
 * cannot be reached) so the controller answers with it. The first page of the release list is
 * kept in the memory cache for an hour.
 */
using EPiServer.Logging;
using System.Net;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Json;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ProductUpdates;

internal class ProductUpdateService(
    DorvatixOptions options,
    AiAssistantHttpClientFactory httpClientFactory,
    IAiAssistantMemoryCache memoryCache) : GoogleServiceBase(options, httpClientFactory), IProductUpdateService
{
    private const string ApiPath = IntegrationApiPrefix + "/ProductUpdates";

    /// <summary>
    /// Only the first page (no cursor) is cached. The key holds the installed version and the
    /// limit, so a different limit misses the cache: a null limit gives a key ending in ':', while
    /// 10 gives one ending in ':10'.
    /// </summary>
    public async Task<ProductUpdateResult<ReleaseUpdatesModel>> ListReleasesAsync(string cursor, int? limit, CancellationToken cancellationToken = default)
    {
        string installedVersion = VersionResolver.ResolvePackageVersion();
        string cacheKey = $"ProductUpdates:FirstPage:{installedVersion}:{limit}";
        if (string.IsNullOrEmpty(cursor) && memoryCache.Get(cacheKey) is ProductUpdateResult<ReleaseUpdatesModel> cached)
        {
            return cached;
        }

        // The cursor and the limit are added only when given, and the text values are URL-escaped.
        string query = $"installedVersion={Uri.EscapeDataString(installedVersion)}"
                       + (string.IsNullOrEmpty(cursor) ? string.Empty : $"&cursor={Uri.EscapeDataString(cursor)}")
                       + (limit.HasValue ? $"&limit={limit.Value}" : string.Empty);
        ProductUpdateResult<ReleaseUpdatesModel> result = await GetAsync<ReleaseUpdatesModel>($"{ApiPath}/Releases?{query}", cancellationToken);

        // Only successful first pages are cached, so a failure is retried on the next call.
        if (result.IsSuccess && string.IsNullOrEmpty(cursor))
        {
            memoryCache.SetWithSize(cacheKey, result, AiAssistantCacheEntrySizes.ProductUpdatesFirstPageKilobytes, TimeSpan.FromHours(1));
        }

        return result;
    }

    /// <summary>
    /// A null version becomes an empty path segment.
    /// </summary>
    public Task<ProductUpdateResult<ReleaseUpdateDetailModel>> GetReleaseAsync(string version, CancellationToken cancellationToken = default)
        => GetAsync<ReleaseUpdateDetailModel>($"{ApiPath}/Releases/{Uri.EscapeDataString(version ?? string.Empty)}", cancellationToken);

    private async Task<ProductUpdateResult<T>> GetAsync<T>(string path, CancellationToken cancellationToken)
    {
        try
        {
            HttpClient httpClient = GetHttpClient();
            httpClient.DefaultRequestHeaders.Add("x-api-key", options.AiAssistantOptions.ApiKey);

            using HttpResponseMessage response = await httpClient.GetAsync(path, cancellationToken);
            string content = await response.Content.ReadAsStringAsync(cancellationToken);
            // An empty or whitespace body gives no envelope, so Data stays default.
            ProductUpdateEnvelope<T>? envelope = string.IsNullOrWhiteSpace(content) ? null : UnifiedJsonSerializer.Deserialize<ProductUpdateEnvelope<T>>(content);

            // Success needs both an HTTP success status and an envelope that reports success.
            bool isSuccess = response.IsSuccessStatusCode && envelope is { IsSuccess: true };
            // A 2xx response without a successful envelope is reported as 502 Bad Gateway;
            // otherwise the remote status is kept. Without an envelope message, a failure falls
            // back to the reason phrase.
            return new ProductUpdateResult<T>
            {
                IsSuccess = isSuccess,
                Data = envelope is null ? default! : envelope.Data!,
                Message = envelope?.Message ?? (isSuccess ? string.Empty : response.ReasonPhrase ?? string.Empty),
                StatusCode = response.IsSuccessStatusCode && !isSuccess ? HttpStatusCode.BadGateway : response.StatusCode,
            };
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException { CancellationToken.IsCancellationRequested: false })
        {
            // Only network errors and timeouts reach this handler. A TaskCanceledException whose
            // token was cancelled is not caught, so a caller's cancellation still propagates.
            Logger.Error($"Release notes could not be read: {exception.Message}", exception);
            return new ProductUpdateResult<T>
            {
                IsSuccess = false,
                Message = exception.Message,
                StatusCode = HttpStatusCode.ServiceUnavailable,
            };
        }
    }
}

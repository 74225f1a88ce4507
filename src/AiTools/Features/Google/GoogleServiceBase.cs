/*
 * Base for services that call the assistant's own integration API. GetHttpClient creates a client
 * from the factory and points it at the configured API base path; derived classes build paths
 * under the api/integrations prefix. The logger is created on first use.
 */
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google;

public abstract class GoogleServiceBase
{
    private readonly DorvatixOptions _options;
    private readonly AiAssistantHttpClientFactory _httpClientFactory;
    protected const string IntegrationApiPrefix = "api/integrations";
    private ILogger? _logger;

    protected GoogleServiceBase(DorvatixOptions options, AiAssistantHttpClientFactory httpClientFactory)
    {
        _options = options;
        _httpClientFactory = httpClientFactory;
    }

    protected ILogger Logger => _logger ?? (_logger = EPiServer.Logging.LogManager.GetLogger(typeof(GoogleServiceBase)));

    protected HttpClient GetHttpClient()
    {
        var httpClient = _httpClientFactory.Create(true);
        // Relative paths resolve against this address, so a base path without a trailing slash
        // loses its last segment.
        httpClient.BaseAddress = new Uri(_options.AiAssistantOptions.ApiBasePath);
        return httpClient;
    }
}

/*
 * Hands out named HttpClient instances from IHttpClientFactory. Create(true) or Create() gives the
 * redirect-following client, and Create(false) gives the client that does not follow redirects.
 */
using System;
using System.Net.Http;

namespace Dorvatix.CMS.AiAssistant.Infrastructure;

public class AiAssistantHttpClientFactory
{
    private readonly IHttpClientFactory _httpClientFactory;

    public const string AiAssistantHttpClientName = "AiAssistantHttpClient";
    public const string AiAssistantNoAutoRedirectClientName = "AiAssistantHttpClientNoAutoRedirect";

    public AiAssistantHttpClientFactory(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public HttpClient Create(bool allowAutoRedirect = true)
    {
        HttpClient client = _httpClientFactory.CreateClient(allowAutoRedirect 
            ? AiAssistantHttpClientName 
            : AiAssistantNoAutoRedirectClientName);

        // Each call gets a fresh instance, so setting the five-minute timeout here affects only
        // the client being returned.
        client.Timeout = TimeSpan.FromMinutes(5);

        return client;
    }
}

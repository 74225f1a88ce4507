/*
 * Resolves the framework IHttpClientFactory from the service locator and returns the client
 * registered under one of two names, picking the no-redirect name when allowAutoRedirect is false.
 */
using EPiServer;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;

namespace Dorvatix.CMS.AiAssistant.Infrastructure
{
    public class HttpClientFactory
    {
        public const string ClientName = "AiAssistantHttpClient";
        public const string NoAutoRedirectClientName = "AiAssistantHttpClientNoAutoRedirect";

        public HttpClient Create(bool allowAutoRedirect = true)
        {
            var httpClient = ServiceLocator.Current.GetRequiredService<System.Net.Http.IHttpClientFactory>().CreateClient(allowAutoRedirect
                ? ClientName
                : NoAutoRedirectClientName);

            // Every returned client gets a five-minute timeout, whatever its named registration
            // set.
            httpClient.Timeout = TimeSpan.FromMinutes(5);

            return httpClient;
        }
    }
}

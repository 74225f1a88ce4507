/*
 * Restricts the process-wide TLS protocols, then returns a new client from the registered
 * IHttpClientFactory.
 */
using System.Net;
using System.Net.Http;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Infrastructure;

public class UnifiedHttpClientFactory
{
    public HttpClient Create()
    {
        // Enables TLS 1.2 and TLS 1.3 connections
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

        // Resolved through the global service locator, so the container must already be built when
        // Create runs.
        var factory = ServiceLocator.Current.GetRequiredService<IHttpClientFactory>();

        return factory.CreateClient();
    }
}

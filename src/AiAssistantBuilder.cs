/*
 * Wraps the dependency-injection service collection so further setup can be attached to it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant;

public class AiAssistantBuilder
{
    public IServiceCollection Services { get; set; }

    public AiAssistantBuilder(IServiceCollection services)
    {
        Services = services;
    }
}

/*
 * Picks the first injected IExternalMetadataService whose ProviderName equals the given name
 * exactly, case included, and returns null when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public class ExternalMetadataServiceResolver
{
    private readonly IEnumerable<IExternalMetadataService> _externalMetadataServices;

    public ExternalMetadataServiceResolver(IEnumerable<IExternalMetadataService> externalMetadataServices)
    {
        _externalMetadataServices = externalMetadataServices;
    }

    public IExternalMetadataService Resolve(string providerName)
    {
        return _externalMetadataServices.FirstOrDefault(x => x.ProviderName == providerName);
    }
}

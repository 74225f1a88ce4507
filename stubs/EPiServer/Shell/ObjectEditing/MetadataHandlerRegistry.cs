// Part of the CMS stand-in (EPiServer.*): the metadata extenders registered for model types.
namespace EPiServer.Shell.ObjectEditing;

public class MetadataHandlerRegistry
{
    private readonly List<(Type Type, IMetadataExtender Extender)> _handlers = new();

    public void RegisterMetadataHandler(Type type, IMetadataExtender metadataHandler)
    {
        lock (_handlers)
        {
            _handlers.Add((type, metadataHandler));
        }
    }

    /// <summary>The extenders registered for the type or one of its bases, in registration order.</summary>
    public IEnumerable<IMetadataExtender> GetMetadataExtenders(Type type)
    {
        lock (_handlers)
        {
            return _handlers.Where(h => h.Type.IsAssignableFrom(type)).Select(h => h.Extender).ToList();
        }
    }
}

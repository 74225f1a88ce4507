// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Data.Dynamic;

public interface IDynamicData
{
    Identity Id { get; set; }
}

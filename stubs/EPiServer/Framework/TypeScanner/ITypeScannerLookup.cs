// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.TypeScanner;

public interface ITypeScannerLookup
{
    IEnumerable<Type> AllTypes { get; }
}

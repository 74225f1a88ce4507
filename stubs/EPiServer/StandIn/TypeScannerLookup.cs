// Part of the CMS stand-in (EPiServer.* is not served here): the types of the site's and add-ons' assemblies.
using EPiServer.Framework.TypeScanner;

namespace EPiServer.StandIn;

public class TypeScannerLookup : ITypeScannerLookup
{
    private readonly Lazy<IReadOnlyList<Type>> _types = new(() => AppAssemblies.Types.ToList());

    public IEnumerable<Type> AllTypes => _types.Value;
}

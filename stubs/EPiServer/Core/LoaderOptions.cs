// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Collections;

namespace EPiServer.Core;

public class LoaderOptions : IEnumerable<LanguageLoaderOption>
{
    private readonly List<LanguageLoaderOption> _options = [];

    public LoaderOptions Add(LanguageLoaderOption option)
    {
        _options.Add(option);
        return this;
    }

    public IEnumerator<LanguageLoaderOption> GetEnumerator() => _options.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

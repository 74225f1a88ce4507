// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public class LoaderOptions : IEnumerable<LoaderOptionBase>
{
    private readonly List<LoaderOptionBase> _options = [];

    public void Add(LoaderOptionBase option) => _options.Add(option);

    public T? Get<T>() where T : LoaderOptionBase => _options.OfType<T>().FirstOrDefault();

    public IEnumerator<LoaderOptionBase> GetEnumerator() => _options.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class LoaderOptionBase;

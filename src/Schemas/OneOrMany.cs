/*
 * Holds zero, one or several items in an array-backed struct that always enumerates and never
 * yields a null sequence. A default instance counts as empty.
 */
using System.Collections;

namespace Dorvatix.CMS.AiAssistant.Schemas;

/// <summary>
/// Provides a minimal no-null public contract for a "one item or a sequence" response
/// without exposing an outward <see cref="List{T}" />. Callers use <see cref="HasOne"/> and
/// <see cref="HasMany"/> to inspect how many items are held.
/// </summary>
public readonly struct OneOrMany<T> : IReadOnlyCollection<T>
{
    private readonly T[]? _items;

    public OneOrMany(T item)
    {
        // A null item gives an empty collection, not one that holds null.
        _items = item is null
            ? null
            : new[] { item };
    }

    public OneOrMany(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);

        // Copies the source, and null elements within it are kept.
        _items = items.ToArray();
    }

    public OneOrMany(params T[] items)
        : this((IEnumerable<T>)items)
    {
    }

    public int Count => _items?.Length ?? 0;

    public bool HasOne => Count == 1;

    public bool HasMany => Count > 1;

    /// <summary>
    /// Falls back to an empty array for default or null-item instances.
    /// </summary>
    public IEnumerator<T> GetEnumerator() => (_items ?? Array.Empty<T>()).AsEnumerable().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

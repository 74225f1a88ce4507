/*
 * Splits a sequence into fixed-size lists and reads an enum value's Description attribute.
 */
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Extensions;
public static class EnumerableExtensions
{
    public static IEnumerable<List<T>> Split<T>(this IEnumerable<T> source, int size)
    {
        // Lazy: with size 2, five items yield [a,b], [c,d], [e]; an empty source yields nothing.
        var list = new List<T>(size);
        foreach (T item in source)
        {
            list.Add(item);
            if (list.Count == size)
            {
                yield return list;
                // Starts a new list after each yield, because the yielded list now belongs to the
                // caller.
                list = new List<T>(size);
            }
        }
        if (list.Count > 0)
        {
            yield return list;
        }
    }

    public static string GetDescription(this System.Enum value)
    {
        var fi = value.GetType().GetField(value.ToString());
        var attribute = fi?.GetCustomAttribute<DescriptionAttribute>();

        // Without a Description attribute, the member name is returned.
        return attribute?.Description ?? value.ToString();
    }
}

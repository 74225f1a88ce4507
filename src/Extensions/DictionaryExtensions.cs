/*
 * Copies entries from another dictionary into this one; a key already present keeps its existing
 * value.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Extensions;

internal static class DictionaryExtensions
{
    public static void Merge(this Dictionary<string, object> current, Dictionary<string, object> dictionary)
    {
        foreach (var keyValuePair in dictionary)
        {
            current.TryAdd(keyValuePair.Key, keyValuePair.Value);
        }
    }
}

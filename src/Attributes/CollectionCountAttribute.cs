/*
 * Checks that a value is a collection whose count lies within the inclusive bounds. Null or
 * non-enumerable values fail, and a string counts its characters.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections;

namespace Dorvatix.CMS.AiAssistant.Attributes;

public class CollectionCountAttribute : ValidationAttribute
{
    private readonly int _minCount;

    private readonly int _maxCount;

    public CollectionCountAttribute(int minCount, int maxCount = int.MaxValue)
    {
        _minCount = minCount;
        _maxCount = maxCount;
    }

    public override bool IsValid(object? value)
    {
        if (value is not IEnumerable collection)
        {
            return false;
        }

        // Enumerates the whole collection to count it.
        int count = collection.Cast<object>().Count();
        return count >= _minCount && count <= _maxCount;
    }
}

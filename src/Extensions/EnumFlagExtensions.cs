/*
 * Tests whether two enum values share any bit; zero on either side matches only zero, so None
 * against None is true.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Extensions;

public static class EnumFlagExtensions
{
    public static bool HasAnyFlag<T>(this T value, T target) where T : Enum
    {
        var current = Convert.ToInt64(value);
        var flag = Convert.ToInt64(target);

        if (current == 0L || flag == 0L) return current == flag;

        return (current & flag) != 0L;
    }
}

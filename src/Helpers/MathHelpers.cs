/*
 * Rounds midpoints away from zero, so 2.5 becomes 3 and -2.5 becomes -3, not banker's 2.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Helpers;

internal static class MathHelpers
{
    public static decimal RoundNoDecimal(decimal value)
    {
        return Math.Round(value, 0, MidpointRounding.AwayFromZero);
    }

    public static decimal RoundTwoDecimalPlaces(decimal value)
    {
        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    public static int ConvertToInt(this double value)
    {
        return (int)Math.Round(value, 0, MidpointRounding.AwayFromZero);
    }
}

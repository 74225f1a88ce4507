/*
 * Returns the description AttributeHelpers gives for the tone's type and "Name", or Name when that
 * is null.
 */
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Tones;

public static class AiToneExtensions
{
    public static string GetDescription(this IAiTone tone)
    {
        return AttributeHelpers.GetDescription(tone.GetType(), "Name") ?? tone.Name;
    }
}

/*
 * Gets a description for the tone type's Name property through the type helper, falling back to
 * Name when it returns null.
 */
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Tones;

public static class AiToneExtensions
{
    public static string GetDescription(this IAiTone tone)
    {
        return tone.GetType().GetDescription(nameof(tone.Name)) ?? tone.Name;
    }
}

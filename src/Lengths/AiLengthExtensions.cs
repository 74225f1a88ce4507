/*
 * Picks a length's display text, falling back to its short Name.
 */
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Lengths;

public static class AiLengthExtensions
{
    public static string GetDescription(this IAiLength length)
    {
        // When the helper returns null for the "Name" member, the short Name is used.
        string name = AttributeHelpers.GetDescription(length.GetType(), "Name");

        return name ?? length.Name;
    }
}

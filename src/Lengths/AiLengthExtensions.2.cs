using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Lengths;

/// <summary>
/// <see cref="IAiLength"/> extensions
/// </summary>
public static class AiLengthExtensions
{
    /// <summary>
    /// Get description attribute
    /// </summary>
    /// <param name="length">The <see cref="IAiLength"/></param>
    /// <returns>The description</returns>
    public static string GetDescription(this IAiLength length)
        => AttributeHelpers.GetDescription(length.GetType(), nameof(length.Name)) ?? length.Name;
}

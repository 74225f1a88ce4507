using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Formats;

/// <summary>
/// <see cref="IAiFormat"/> extensions
/// </summary>
public static class AiFormatExtensions
{
    /// <summary>
    /// Get description attribute
    /// </summary>
    /// <param name="format">The <see cref="IAiFormat"/></param>
    /// <returns>The format</returns>
    public static string GetDescription(this IAiFormat format)
        => AttributeHelpers.GetDescription(format.GetType(), nameof(format.Name)) ?? format.Name;
}

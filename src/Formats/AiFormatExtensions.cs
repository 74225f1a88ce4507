/*
 * Returns the description that AttributeHelpers yields for the format type's "Name" member, or the
 * format's Name when that is null.
 */
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Formats
{
    public static class AiFormatExtensions
    {
        public static string GetDescription(this IAiFormat format)
        {
            return AttributeHelpers.GetDescription(format.GetType(), "Name") ?? format.Name;
        }
    }
}

/*
 * Sets the alt text on every image in rich text whose src equals the given path. It applies a
 * regex to the serialised HTML and returns a new XhtmlString built from the result, which holds
 * the same markup when no tag matches.
 */
using EPiServer.Core;
using System.Web;
using System.Text.RegularExpressions;

namespace Dorvatix.CMS.AiAssistant.Helpers
{
    public static class XhtmlStringHelpers
    {
        public static XhtmlString AddOrUpdateAltText(XhtmlString xhtmlString, string imageSrc, string altText)
        {
            // A leading "~" is dropped, so "~/img/a.png" matches tags whose src is "/img/a.png".
            imageSrc = imageSrc.TrimStart('~');
            altText = HttpUtility.HtmlAttributeEncode(altText)?.Replace(">", "&gt;");
            var html = xhtmlString.ToString();

            // Find all img tags with the matching src, handling cases where alt appears before or after src
            var pattern = @"<img\b[^<>]*\bsrc\s*=\s*(['""])" + Regex.Escape(imageSrc) + @"\1[^<>]*>";

            // The backreference makes the src value close with the same quote that opened it, and
            // the escaped path must match exactly, including its case and any query string.
            var updatedHtml = Regex.Replace(html, pattern, match =>
            {
                var imgTag = match.Value;

                // Check if the alt attribute exists
                var altPattern = @"\balt\s*=\s*(['""])[^'""]*\1";
                if (Regex.IsMatch(imgTag, @"\balt\s*="))
                {
                    // Update the alt attribute
                    return Regex.Replace(imgTag, altPattern, _ => $"alt=\"{altText}\"");
                }

                // Insert the alt attribute before the closing '>' if missing
                return imgTag.Insert(imgTag.Length - 1, $" alt=\"{altText}\"");
            });

            return new XhtmlString(updatedHtml);
        }
    }
}

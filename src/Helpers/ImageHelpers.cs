/*
 * Builds data URIs for base64 image content and checks whether a stream holds SVG markup.
 * TryReadStreamIfSvg rewinds a seekable stream before and after reading and leaves it open, so the
 * caller can read it again.
 */
using System;
using System.IO;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Helpers;

public static class ImageHelpers
{
    /// <summary>
    /// Example: format "webp" and data "AAAA" give "data:image/webp;base64,AAAA". Neither argument
    /// is checked or encoded.
    /// </summary>
    public static string BuildEmbeddedBase64Image(string imageFormat, string base64Image)
    {
        return $"data:image/{imageFormat};base64,{base64Image}";
    }

    public static string BuildEmbeddedWebpBase64Image(string base64Image)
    {
        return BuildEmbeddedBase64Image("webp", base64Image);
    }

    public static string BuildEmbeddedJpegBase64Image(string base64Image)
    {
        return BuildEmbeddedBase64Image("jpeg", base64Image);
    }

    public static string BuildEmbeddedSvgBase64Image(string base64Image)
    {
        return BuildEmbeddedBase64Image("svg+xml", base64Image);
    }

    /// <summary>
    /// Returns true only when the text contains both an opening and a closing svg tag. content
    /// holds the read text even when false, and stays empty if reading throws. A stream that cannot
    /// seek is consumed and not rewound.
    /// </summary>
    public static bool TryReadStreamIfSvg(Stream stream, out string content)
    {
        content = string.Empty;
        // 1. Reset stream if seekable
        if (stream.CanSeek)
            stream.Seek(0, SeekOrigin.Begin);

        try
        {
            // 2. StreamReader auto-detects UTF-8 BOMs and non-BOM UTF-8
            using (var reader = new StreamReader(
                       stream: stream,
                       encoding: Encoding.UTF8,
                       detectEncodingFromByteOrderMarks: true,
                       bufferSize: 1024,
                       leaveOpen: true))
            {
                // 3. Read entire content (fastest for small/medium files in MVC)
                content = reader.ReadToEnd();

                // 4. Fast check for opening & closing <svg> tags
                if (content.Contains("<svg") && content.Contains("</svg>"))
                    return true;
            }
        }
        catch
        {
            // Swallow any IO/encoding exceptions—treat as not SVG
            return false;
        }
        finally
        {
            // 5. Reset stream for downstream processing
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);
        }

        return false;
    }
}

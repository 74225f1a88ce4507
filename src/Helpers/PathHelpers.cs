/*
 * Gets the file name from a path or URL, dropping any query or fragment: "img/a.png?v=2#x" gives
 * "a.png".
 */
using System;
using System.IO;

namespace Dorvatix.CMS.AiAssistant.Helpers;

internal static class PathHelpers
{
    public static string GetFileName(string path)
    {
        if( !Uri.TryCreate( path, UriKind.RelativeOrAbsolute, out var uri ) )
        {
            return Path.GetFileName( path );
        }

        return Path.GetFileName( uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString.Split( '?', '#' )[0] );
    }
}

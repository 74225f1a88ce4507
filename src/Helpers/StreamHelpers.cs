/*
 * Writes an error text to a caller's stream, adding the shared error prefix when it is missing.
 */
using System.IO;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Helpers
{
    internal static class StreamHelpers
    {
        public static async Task WriteErrorMessageToStreamAsync(this Stream stream, string message)
        {
            // Disposing the writer flushes the text and, by default, also closes the passed
            // stream.
            await using var writer = new StreamWriter(stream);
            await writer.WriteAsync(StringHelpers.AddErrorPrefixIfNotExists(message));
        }
    }
}

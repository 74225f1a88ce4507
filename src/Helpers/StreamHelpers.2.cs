namespace Dorvatix.CMS.AiAssistant.Helpers;

using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Stream helpers
/// </summary>
public static class StreamHelpers
{
    /// <summary>
    /// Writes an error message to a stream
    /// </summary>
    /// <param name="stream">A output stream to write to</param>
    /// <param name="message">Text message</param>
    public static async Task WriteErrorMessageToStreamAsync(Stream stream, string message)
    {
        // Disposing the writer flushes it and also closes the underlying stream, so nothing can be
        // written afterwards.
        await using var streamWriter = new StreamWriter(stream);
        // The prefix is added only once, so messages already marked as errors are not doubled.
        await streamWriter.WriteAsync(StringHelpers.AddErrorPrefixIfNotExists(message));
    }
}

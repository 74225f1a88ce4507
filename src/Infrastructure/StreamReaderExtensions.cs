/*
 * Reads a StreamReader to the end in chunks of 1024 characters into one string. Cancellation is
 * checked after each chunk is read, so the read that is in progress still completes before
 * OperationCanceledException is thrown.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Infrastructure;

public static class StreamReaderExtensions
{
    public static async Task<string> ReadStreamToEndAsync(this StreamReader reader, CancellationToken cancellationToken)
    {
        char[] buffer = new char[1024];
        StringBuilder result = new StringBuilder();
        int bytesRead;

        // The loop ends when ReadAsync returns 0, which means end of stream.
        while ((bytesRead = await reader.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();

            result.Append(buffer, 0, bytesRead);
        }

        return result.ToString();
    }
}

/*
 * Builds a name-based version 5 UUID from a SHA-1 hash of the namespace bytes followed by the
 * name's UTF-8 bytes, so the same namespace and name always give the same Guid.
 */
namespace Dorvatix.CMS.AiAssistant.Helpers;

using System;
using System.Security.Cryptography;

internal static class DeterministicGuidGenerator
{
    internal static Guid Generate(Guid namespaceId, string name)
    {
        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        var namespaceBytes = namespaceId.ToByteArray();
        // ToByteArray stores the first three fields little-endian. This swap puts them in network
        // order for hashing, and the swap after hashing turns the result back into Guid layout.
        SwapByteOrder(namespaceBytes);

        var nameBytes = System.Text.Encoding.UTF8.GetBytes(name);
        var hashInput = new byte[namespaceBytes.Length + nameBytes.Length];
        Buffer.BlockCopy(namespaceBytes, 0, hashInput, 0, namespaceBytes.Length);
        Buffer.BlockCopy(nameBytes, 0, hashInput, namespaceBytes.Length, nameBytes.Length);

        byte[] hash;
        using (var sha1 = SHA1.Create())
        {
            hash = sha1.ComputeHash(hashInput);
        }

        var result = new byte[16];
        Buffer.BlockCopy(hash, 0, result, 0, 16);
        result[6] = (byte)((result[6] & 0x0f) | 0x50); // UUID version 5
        result[8] = (byte)((result[8] & 0x3f) | 0x80); // RFC 4122 variant

        SwapByteOrder(result);
        return new Guid(result);
    }

    /// <summary>
    /// Reverses bytes 0-3, 4-5 and 6-7; calling it twice restores the input.
    /// </summary>
    private static void SwapByteOrder(byte[] guid)
    {
        SwapBytes(guid, 0, 3);
        SwapBytes(guid, 1, 2);
        SwapBytes(guid, 4, 5);
        SwapBytes(guid, 6, 7);
    }

    private static void SwapBytes(byte[] guid, int left, int right)
    {
        (guid[left], guid[right]) = (guid[right], guid[left]);
    }
}

/*
 * Builds a name-based, repeatable Guid: the namespace bytes followed by the UTF-8 name are hashed
 * with SHA-1, then version and variant bits are stamped in. The same namespace and name always
 * give the same Guid.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dorvatix.CMS.AiAssistant;

/// <summary>
/// Guid Version 5 (using SHA1)
/// https://www.ietf.org/rfc/rfc4122.txt
/// </summary>
internal static class DeterministicGuid
{
    internal static Guid Create(Guid namespaceId, string name)
    {
        byte[] nameBytes = Encoding.UTF8.GetBytes(name);
        byte[] namespaceBytes = namespaceId.ToByteArray();
        // ToByteArray stores the first three Guid fields little-endian, so this swap puts them in
        // big-endian order before hashing. The swap before construction reverses it, so the Guid
        // constructor reads the fields as intended.
        SwapByteOrder(namespaceBytes);
        byte[] hash = namespaceBytes.Concat(nameBytes).ToArray();

        byte[] sha1Bytes;
        using (SHA1 sha1 = SHA1.Create())
        {
            sha1Bytes = sha1.ComputeHash(hash);
        }

        var data = new byte[16];
        // Only the first 16 of the 20 SHA-1 bytes are kept.
        System.Array.Copy(sha1Bytes, 0, data, 0, 16);

        // Set the version field to 5
        data[6] = (byte)((data[6] & 0x0f) | 0x50);

        // Set the top bits of the Clock Sequence high byte to '10'
        data[8] = (byte)((data[8] & 0x3f) | 0x80);

        SwapByteOrder(data);
        return new Guid(data);
    }

    private static void SwapByteOrder(byte[] guid)
    {
        SwapBytes(guid, 0, 3);
        SwapBytes(guid, 1, 2);
        SwapBytes(guid, 4, 5);
        SwapBytes(guid, 6, 7);
    }

    /// <summary>
    /// Exchanges two positions in place; the calls (0,3) and (1,2) together reverse bytes 0 to 3.
    /// </summary>
    private static void SwapBytes(byte[] guid, int left, int right)
    {
        ref byte leftRef = ref guid[left];
        ref byte rightRef = ref guid[right];

        byte temp = guid[right];
        byte tempLeft = guid[left];

        leftRef = temp;
        rightRef = tempLeft;
    }
}

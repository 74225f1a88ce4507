/*
 * Hashes a string with SHA-256 after trimming and invariant lower-casing, so inputs differing only
 * in case or surrounding whitespace match.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Helpers;

public static class HashHelper
{
    public static byte[] ComputeSha256(string input)
    {
        using var sha = SHA256.Create();
        var normalized = input.Trim().ToLowerInvariant();
        var bytes = Encoding.UTF8.GetBytes(normalized);
        return sha.ComputeHash(bytes);
    }
}

/*
 * Fingerprints a chat request's instructions, repair instructions and tools as uppercase hex
 * SHA-256 of their JSON. A usage baseline is extended only while this fingerprint stays unchanged.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

internal static class ChatInputTokenEstimators
{
    internal const string OpenAiProviderName = "OpenAI";
    internal const string DorvatixAiServiceProviderName = "dorvatix-service";

    internal static string GetRequestDefinitionFingerprint(AiChatRequest request)
    {
        var payload = JsonSerializer.Serialize(new
        {
            request.Instructions,
            request.RepairInstructions,
            request.Tools
        });
        return CreateFingerprint(payload);
    }

    static string CreateFingerprint(string value)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
    }
}

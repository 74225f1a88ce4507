/*
 * Shared System.Text.Json options that write and read property names in camelCase.
 */
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant;

internal class JsonSettings
{ 
    internal static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}

/*
 * Shared serializer options that write property names in camel case, e.g. ImageName becomes
 * imageName.
 */
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Json;

public class JsonSettings
{
    public static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}

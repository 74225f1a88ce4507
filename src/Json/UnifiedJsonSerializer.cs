/*
 * Routes all JSON reads and writes through the shared camel-case options, so property names match
 * in both directions. TryDeserialize wraps Deserialize and turns any exception, such as malformed
 * JSON or null input, into false with a default value.
 */
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Json;

public static class UnifiedJsonSerializer
{
    public static string Serialize(object value)
    {
        return JsonSerializer.Serialize(value, JsonSettings.JsonSerializerOptions);
    }

    public static TValue Deserialize<TValue>(string json)
    {
        return JsonSerializer.Deserialize<TValue>(json, JsonSettings.JsonSerializerOptions);
    }

    public static bool TryDeserialize<TValue>(string json, out TValue value)
    {
        try
        {
            value = Deserialize<TValue>(json);

            return true;
        }
        catch
        {
            // The literal "null" does not reach this catch: it deserializes to null and returns
            // true.
            value = default;

            return false;
        }
    }
}

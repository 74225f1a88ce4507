/*
 * Shared JSON helpers for the GA4 page tools. One options instance both reads model arguments and
 * writes result envelopes, so the same naming policy and case-insensitive matching apply in both
 * directions.
 */
using System;
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal static class Ga4ChatJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = SnakeCaseJsonNamingPolicy.Instance,
    };

    /// <summary>
    /// Returns false instead of throwing when the JSON is malformed or mistyped, and arguments then
    /// stays a fresh default instance. A JSON null also succeeds and yields defaults.
    /// </summary>
    public static bool TryParseArguments<TArguments>(JsonElement element, out TArguments arguments) where TArguments : new()
    {
        arguments = new TArguments();
        try
        {
            arguments = element.Deserialize<TArguments>(Options) ?? new TArguments();
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    public static string Success(string period, object data)
    {
        return JsonSerializer.Serialize(
            new
            {
                status = "success",
                period,
                data,
            },
            Options);
    }
}

/*
 * Builds the argument schemas for the GA4 page tools from small helpers. Every schema is strict:
 * all properties are required and no others are allowed, so optional inputs are modelled as
 * nullable types that the model sends as null. The public properties use =>, so each read builds
 * new dictionaries, although all of them share the single Periods array.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Ga4;

internal static class PageGa4ChatToolSchemas
{
    /// <summary>
    /// Must match the strings Ga4ChatPeriodParser.TryParse accepts exactly; an entry missing there
    /// would pass the schema yet fail parsing.
    /// </summary>
    private static readonly string[] Periods =
    {
        "period_7_days",
        "period_14_days",
        "period_28_days",
        "period_6_weeks",
        "period_12_weeks",
        "period_6_months",
    };

    public static Dictionary<string, object> PeriodOnly => Object((
        "period",
        String(Periods, "Reporting period.")));

    public static Dictionary<string, object> PeriodAndLimit => Object((
        "period",
        String(Periods, "Reporting period.")),
        ("limit", NullableInteger("Maximum number of items; null uses the existing default.")));

    public static Dictionary<string, object> AudienceBreakdown => Object((
        "period",
        String(Periods, "Reporting period.")),
        ("dimension", String(new[] { "deviceCategory", "country", "city", "language" }, "Audience dimension.")),
        ("limit", NullableInteger("Maximum number of rows; null uses the existing default.")));

    public static Dictionary<string, object> Events => Object((
        "period",
        String(Periods, "Reporting period.")),
        ("only_key_event", NullableBoolean("Null uses the existing default (true).")),
        ("limit", NullableInteger("Maximum number of events; null uses the existing default.")));

    /// <summary>
    /// Properties keep the order of the arguments, and required is copied from their keys; for
    /// example, Events yields required ["period", "only_key_event", "limit"]. A repeated name makes
    /// ToDictionary throw.
    /// </summary>
    private static Dictionary<string, object> Object(params (string Name, object Schema)[] parameters)
    {
        var properties = parameters.ToDictionary(parameter => parameter.Name, parameter => parameter.Schema);
        return new Dictionary<string, object>
        {
            ["type"] = "object",
            ["properties"] = properties,
            ["required"] = properties.Keys.ToArray(),
            ["additionalProperties"] = false,
        };
    }

    private static Dictionary<string, object> String(string[] enumValues, string description) =>
        new()
        {
            ["type"] = "string",
            ["enum"] = enumValues,
            ["description"] = description,
        };

    /// <summary>
    /// Every nullable integer is bounded from 1 to 20. The description tells the model that null
    /// means the service's default applies.
    /// </summary>
    private static Dictionary<string, object> NullableInteger(string description) =>
        new()
        {
            ["type"] = new[] { "integer", "null" },
            ["minimum"] = 1,
            ["maximum"] = 20,
            ["description"] = description,
        };

    private static Dictionary<string, object> NullableBoolean(string description) =>
        new()
        {
            ["type"] = new[] { "boolean", "null" },
            ["description"] = description,
        };
}

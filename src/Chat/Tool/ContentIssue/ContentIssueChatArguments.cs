/*
 * Argument readers shared by the content issue chat services: optional strings, booleans,
 * integers in a range and the issue_types list, each failing on a value of the wrong JSON kind.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue;

/// <summary>
/// Static argument readers for the content issue tools. Each Try method returns true when the
/// property is missing or JSON null, leaving its default. It returns false only for a wrong JSON
/// kind or an out-of-range value. Callers chain these calls with ||, so the first failing argument
/// ends the parse.
/// </summary>
internal static class ContentIssueChatArguments
{
    /// <summary>
    /// The three profile categories the content issue services pass to the profile lookup and to
    /// the coverage check. Changing this array changes both what is read and what counts as
    /// complete.
    /// </summary>
    public static readonly SiteProfileCategory[] Categories = [SiteProfileCategory.AltText, SiteProfileCategory.Metadata, SiteProfileCategory.Faq];

    public static bool TryReadString(JsonElement arguments, string name, out string? value)
    {
        // Set before any check, so a missing, null or wrong-kind property all leave the caller
        // with null.
        value = null;
        if (!arguments.TryGetProperty(name, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        if (element.ValueKind != JsonValueKind.String)
            return false;
        value = element.GetString();
        return true;
    }

    public static bool TryReadBool(JsonElement arguments, string name, out bool value)
    {
        value = false;
        if (!arguments.TryGetProperty(name, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        // Only real JSON booleans pass; the string "true" or the number 1 fails.
        if (element.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
            return false;
        value = element.GetBoolean();
        return true;
    }

    public static bool TryReadInt(JsonElement arguments, string name, int defaultValue, int minimum, int maximum, out int value)
    {
        // The default only survives a missing or null property. TryGetInt32 overwrites value, so
        // on a false return value holds the read number or zero, not the default. For example,
        // limit 60 against a maximum of 50 returns false with value 60. Callers ignore value on
        // false.
        value = defaultValue;
        if (!arguments.TryGetProperty(name, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        return element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out value) && value >= minimum && value <= maximum;
    }

    /// <summary>
    /// A missing or null list means every issue type; unknown names fail.
    /// </summary>
    public static bool TryReadIssueTypes(JsonElement arguments, string name, out ContentIssueType[] issueTypes)
    {
        // Preset to every enum value, so a missing or null list selects all types.
        issueTypes = Enum.GetValues<ContentIssueType>();
        if (!arguments.TryGetProperty(name, out var element) || element.ValueKind == JsonValueKind.Null)
            return true;
        if (element.ValueKind != JsonValueKind.Array)
            return false;

        var parsed = new List<ContentIssueType>();
        foreach (var item in element.EnumerateArray())
        {
            // One non-string item or one unrecognised name fails the whole list; no partial list
            // is returned.
            if (item.ValueKind != JsonValueKind.String || !PageContentIssueReportMapper.TryParseIssueType(item.GetString(), out var issueType))
                return false;
            parsed.Add(issueType);
        }

        // An empty array keeps the preset of all types. Duplicates collapse, so the same name
        // given twice yields one entry.
        if (parsed.Count > 0)
            issueTypes = parsed.Distinct().ToArray();
        return true;
    }

    /// <summary>
    /// unresolved → false, resolved → true, all → null; anything else fails.
    /// </summary>
    public static bool TryReadResolution(JsonElement arguments, string name, out string filter, out bool? isResolved)
    {
        // Placeholder only; the switch below sets the real value.
        isResolved = false;
        if (!TryReadString(arguments, name, out var value))
        {
            filter = string.Empty;
            return false;
        }

        // A missing or null filter means unresolved. The switch compares strings ordinally, so a
        // differently cased filter falls to default and fails.
        filter = value ?? PageContentIssueReportConstants.ResolutionFilters.Unresolved;
        switch (filter)
        {
            case PageContentIssueReportConstants.ResolutionFilters.Unresolved: isResolved = false; return true;
            case PageContentIssueReportConstants.ResolutionFilters.Resolved: isResolved = true; return true;
            case PageContentIssueReportConstants.ResolutionFilters.All: isResolved = null; return true;
            default: return false;
        }
    }

    /// <summary>
    /// Anonymous projection of a profile for the coverage lists of the summary and list-pages
    /// results.
    /// </summary>
    public static object Profile(Data.Entities.SiteProfile profile) => new
    {
        profile.Id,
        Category = PageContentIssueReportMapper.GetProfileCategoryName(profile.Category),
        profile.Language,
        LastScanned = profile.LastScanned
    };

    /// <summary>
    /// Error payload with the error status and a code string, serialised with the shared chat tool
    /// options.
    /// </summary>
    public static string Error(string error) => JsonSerializer.Serialize(new { status = ChatToolStatuses.Error, error }, ChatToolJson.Options);
}

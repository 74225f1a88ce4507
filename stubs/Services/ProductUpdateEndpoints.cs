// Stand-in for the maker's release-notes service (integration API, api/integrations/ProductUpdates),
// which the add-on's ProductUpdateService reads. Releases come from Data/releases.json; the list is
// ordered newest first and paged with a cursor that is the offset of the next page.
using System.Text.Json;

public static class ProductUpdateEndpoints
{
    private record Release(string Version, DateTimeOffset Date, string Summary, List<string> Highlights, bool HasBreakingChanges, string ReleaseNotesHtml);

    public static void MapProductUpdates(this WebApplication app)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Data", "releases.json");
        List<Release> releases = JsonSerializer.Deserialize<List<Release>>(File.ReadAllText(path), JsonSerializerOptions.Web)!
            .OrderByDescending(x => Version.Parse(x.Version)).ToList();

        app.MapGet("/api/integrations/ProductUpdates/Releases", (string? installedVersion, string? cursor, int? limit) =>
        {
            int offset = int.TryParse(cursor, out var o) && o > 0 ? o : 0;
            int take = limit is > 0 ? limit.Value : 10;
            Version installed = Version.TryParse(installedVersion, out var v) ? v : new Version(0, 0);
            var page = releases.Skip(offset).Take(take).ToList();
            bool hasMore = offset + page.Count < releases.Count;
            return Results.Ok(new
            {
                isSuccess = true,
                data = new
                {
                    installedVersion = new { version = installedVersion ?? string.Empty },
                    nextCursor = hasMore ? (offset + page.Count).ToString() : null,
                    hasMore,
                    newerReleaseCount = releases.Count(x => Version.Parse(x.Version) > installed),
                    latestRecommendedVersion = releases.FirstOrDefault(x => !x.HasBreakingChanges)?.Version,
                    items = page.Select(ToItem),
                },
            });
        });

        app.MapGet("/api/integrations/ProductUpdates/Releases/{version}", (string version) =>
        {
            Release? release = releases.FirstOrDefault(x => x.Version == version);
            return release is null
                ? Results.NotFound(new { isSuccess = false, message = $"Release {version} not found." })
                : Results.Ok(new { isSuccess = true, data = new Dictionary<string, object?>(ToItem(release)) { ["notesStatus"] = "published", ["releaseNotesHtml"] = release.ReleaseNotesHtml } });
        });
    }

    private static Dictionary<string, object?> ToItem(Release x) => new()
    {
        ["key"] = x.Version,
        ["version"] = x.Version,
        ["lastUpdatedAt"] = x.Date,
        ["displayDate"] = x.Date,
        ["summary"] = x.Summary,
        ["highlights"] = x.Highlights,
        ["hasBreakingChanges"] = x.HasBreakingChanges,
    };
}

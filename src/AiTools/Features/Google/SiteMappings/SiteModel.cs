/*
 * Row shape for one listed site, filled from a stored mapping and its matching application.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public record SiteModel
{
    public Guid? Id { get; set; }
    public string SiteName { get; set; } = string.Empty;
    public string? SiteUrl { get; set; }
    public DateTimeOffset? LastSynced { get; set; }
}

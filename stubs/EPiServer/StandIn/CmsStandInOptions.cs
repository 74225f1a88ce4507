// Part of the CMS stand-in (EPiServer.* is not served here): its settings, section "EPiServer:StandIn".
namespace EPiServer.StandIn;

public class CmsStandInOptions
{
    public const string SectionName = "EPiServer:StandIn";

    /// <summary>The JSON content file (pages, blocks, media, languages, sites); relative paths are
    /// taken from the content root.</summary>
    public string ContentFile { get; set; } = "App_Data/content.json";

    /// <summary>The signed-in user of every request (the sign-in stand-in).</summary>
    public string UserName { get; set; } = "admin";

    public string[] Roles { get; set; } = ["CmsAdmins", "WebAdmins", "CmsEditors", "WebEditors"];

    /// <summary>Roles that may create, edit and publish content; everyone signed in may read.</summary>
    public string[] EditorRoles { get; set; } = ["CmsAdmins", "WebAdmins", "CmsEditors", "WebEditors", "Administrators"];
}

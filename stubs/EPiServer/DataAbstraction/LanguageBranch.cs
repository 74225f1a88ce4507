// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;
using System.Security.Principal;

namespace EPiServer.DataAbstraction;

public class LanguageBranch
{
    public LanguageBranch(string languageID) => LanguageID = languageID;

    public int ID { get; set; }
    public string LanguageID { get; set; } = string.Empty;
    public string? Name { get; set; }
    public bool Enabled { get; set; } = true;
    public int SortIndex { get; set; }

    /// <summary>Roles that may edit this language; empty means everyone.</summary>
    public IList<string> EditRoles { get; set; } = new List<string>();

    public CultureInfo Culture => CultureInfo.GetCultureInfo(LanguageID);

    public bool QueryEditAccessRights(IPrincipal principal)
        => principal?.Identity?.IsAuthenticated == true && (EditRoles.Count == 0 || EditRoles.Any(principal.IsInRole));
}

// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;
using System.Security.Principal;
namespace EPiServer.DataAbstraction;

public class LanguageBranch
{
    public LanguageBranch() { }

    public LanguageBranch(string languageId) => LanguageID = languageId;

    public int ID { get; set; }
    public string LanguageID { get; set; } = string.Empty;
    public string? Name { get; set; }
    public bool Enabled { get; set; } = true;
    public int SortIndex { get; set; }
    public CultureInfo Culture => CultureInfo.GetCultureInfo(LanguageID);

    /// <summary>Editors may edit content in any enabled language in the stand-in.</summary>
    public bool QueryEditAccessRights(IPrincipal? principal) => Enabled && principal?.Identity?.IsAuthenticated == true;
}

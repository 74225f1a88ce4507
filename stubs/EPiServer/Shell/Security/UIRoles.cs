// Part of the CMS stand-in (EPiServer.*): the role names of the CMS edit and admin UI.
namespace EPiServer.Shell.Security;

public static class UIRoles
{
    public const string CmsAdmins = "CmsAdmins";

    public const string WebAdmins = "WebAdmins";
}

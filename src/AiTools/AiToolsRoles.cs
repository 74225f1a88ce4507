/*
 * Two role name strings for the AI tools area.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools;

public static class AiToolsRoles
{
    public const string Editors = "Editors";
    public const string Administrators = "Administrators";
}

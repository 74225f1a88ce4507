/*
 * Connector-level chat role names; the strings equal those in OpenAiConstants but are separate
 * constants.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public static class AiChatMessageRoles
{
    public const string System = "system";
    public const string Developer = "developer";
    public const string Assistant = "assistant";
    public const string User = "user";
}

/*
 * Names and path for the AI tools module; its ModuleName matches ModuleConstants.ModuleName
 * exactly.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools;

public static class AiToolsModule
{
    public const string ModuleName = "Dorvatix.CMS.AiAssistant";
    public const string ModulePath = "/global/cms/dorvatix-ai-assistant";
    public const string ApiPrefix = "Dorvatix.CMS.AiAssistant.AiTools";
}

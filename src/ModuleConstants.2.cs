/*
 * Shared module constants: the module name, the suggestion API path, header names, a custom prompt
 * marker, authorization settings and additional-data keys.
 */
namespace Dorvatix.CMS.AiAssistant;

public static class ModuleConstants
{
    public const string ModuleName = "Dorvatix.CMS.AiAssistant";

    public const string SuggestionApiPath = "api/1/textsuggestion/suggestAsStream";
    public const string CustomPromptIdentifier = "#";

    public const string ApiKeyHeader = "x-api-key";
    public const string UserHeader = "x-user";

    /// <summary>
    /// A single comma-separated string that lists five role names, not separate values.
    /// </summary>
    public const string RequiredRoles = "WebEditors, CmsEditors, WebAdmins, CmsAdmins, Administrators";
    public const string PolicyName = "AiAssistantPolicy";

    public static class AdditionalData
    {
        public const string PropertyListItemIndex = "propertyListItemIndex";
    }
}

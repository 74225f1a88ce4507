/*
 * Module-wide constants: base addresses for the main, legacy and analyzer services, each with an
 * integration variant, plus relative API paths, HTTP header names, role lists, setting and cache
 * keys, and authorization policy names.
 */
namespace Dorvatix.CMS.AiAssistant;

public static class ModuleConstants
{
    /// <summary>
    /// Each service has a production and an integration base address, and the two differ only in
    /// the host name.
    /// </summary>
    public const string DorvatixApiBaseUrl = "https://service.example";
    public const string DorvatixApiBaseUrlIntegration = "https://integration.service.example";

    public const string LegacyApiBaseUrl = "https://legacy-service.example";
    public const string LegacyApiBaseUrlIntegration = "https://integration.legacy-service.example";

    public const string DorvatixAnalyzerBaseUrl = "https://analyzer.example";
    public const string DorvatixAnalyzerBaseUrlIntegration = "https://integration.analyzer.example";

    public const string ModuleDisplayName = "AI Assistant";

    public const string ModuleName = "Dorvatix.CMS.AiAssistant";
    public const string ApiPrefix = "Dorvatix.CMS.AiAssistant";

    /// <summary>
    /// These paths are relative, with no leading slash; the versioned ones carry api/1, while the
    /// scanner and result paths have no version segment.
    /// </summary>
    public const string DefaultSuggestTextAsStreamApiUrl = "api/1/TextSuggestion/SuggestAsStream";
    public const string DefaultSuggestTextApiUrl = "api/1/TextSuggestion/Suggest";
    public const string DefaultChatApiUrl = "api/1/Chat";
    public const string DefaultModelProfileApiUrl = "api/1/ModelProfile";
    public const string AssessmentPageScannerApiUrl = "api/Scan";
    public const string AssessmentResultApiUrl = "api/Result";

    /// <summary>
    /// Stored as a single char rather than a string, so it is compared one character at a time.
    /// </summary>
    public const char CustomPromptIdentifier = '#';
    /// <summary>
    /// Header names are lowercase; HTTP header names match without regard to case.
    /// </summary>
    public const string ApiKeyHeader = "x-api-key";
    public const string UserHeader = "x-user";
    public const string ChatUserIdHeader = "x-chat-user-id";

    /// <summary>
    /// Comma-separated role lists; the admin list is a subset of the editor list, so every admin
    /// role also meets the editor requirement.
    /// </summary>
    public const string RequiredRoles = "WebEditors, CmsEditors, WebAdmins, CmsAdmins, Administrators";
    public const string RequiredAdminRoles = "WebAdmins, CmsAdmins, Administrators";

    /// <summary>
    /// The service connector and Google connections use the same text for their cache key and
    /// setting key, but each is still a separate constant that can change on its own.
    /// </summary>
    internal const string ServiceConnectorSettingCacheKey = "ServiceConnector";
    internal const string ServiceConnectorSettingKey = "ServiceConnector";
    internal const string SiteMappingsKey = "SiteMapping";
    internal const string GoogleConnectionsSettingKey = "GoogleConnections";
    internal const string GoogleConnectionsSettingCacheKey = "GoogleConnections";
    internal const string IssueScanSettingKey = "IssueScanDutyCycle";

    /// <summary>
    /// The editor policy reuses the module name string, and the admin policy appends .Admin to it.
    /// </summary>
    public const string PolicyName = "Dorvatix.CMS.AiAssistant";
    public const string AdminPolicyName = "Dorvatix.CMS.AiAssistant.Admin";

    /// <summary>
    /// Key strings for additional data entries.
    /// </summary>
    public static class AdditionalData
    {
        public const string PropertyListItemIndex = "propertyListItemIndex";
    }
}

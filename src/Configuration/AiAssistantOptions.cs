/*
 * Settings for the assistant's remote services and local behavior: relative endpoint paths, the
 * API key, sync intervals, SEO length rules, database and scan tuning, cache size and role lists.
 * The service base addresses are derived from Environment and UseTls12; IntegrationApiBaseUrl
 * overrides the integration API's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public class AiAssistantOptions
{
    public const int DefaultCommandTimeout = 300;
    public const int DefaultIssueScanWriteBatchSize = 500;
    public const double DefaultIssueScanDutyCycle = 0.5;
    public const long DefaultMemoryCacheSizeLimitMiB = 1024;

    public bool UseTls12 { get; set; }

    /// <summary>
    /// Nullable, so an unset value stays distinct from an explicit false.
    /// </summary>
    public bool? Enabled { get; set; }
    public bool HideScanButton { get; set; }
    public string ApiBaseUrl { get; set; } = string.Empty;
    public string SuggestTextAsStreamApiUrl { get; set; } = "api/1/TextSuggestion/SuggestAsStream";
    public string SuggestTextApiUrl { get; set; } = "api/1/TextSuggestion/Suggest";
    public string ChatApiUrl { get; set; } = "api/1/Chat";
    public string ModelProfileApiUrl { get; set; } = "api/1/ModelProfile";
    public string Environment { get; set; } = EnvironmentNames.Production;
    /// <summary>
    /// When set, the integration API base address (ApiBasePath) is this value instead of the host
    /// derived from Environment and UseTls12.
    /// </summary>
    public string IntegrationApiBaseUrl { get; set; } = string.Empty;
    /// <summary>
    /// Two switches pick one of four hosts: an integration environment uses the staging pair and
    /// any other uses production, then UseTls12 picks the north host over the south one. For
    /// example, Production with UseTls12 false gives the production south host.
    /// </summary>
    public string ApiBasePath => !string.IsNullOrWhiteSpace(IntegrationApiBaseUrl) ? IntegrationApiBaseUrl : EnvironmentNames.IsIntegration(Environment) ? UseTls12 ? "https://staging.svc-north.example" : "https://staging.svc-south.example" : UseTls12 ? "https://svc-north.example" : "https://svc-south.example";
    /// <summary>
    /// Unlike ApiBasePath, this ignores UseTls12 and depends only on the environment, unless a
    /// base address is set (Dorvatix:AiAssistantOptions:AnalyzerApiBasePath), e.g. a local stand-in.
    /// </summary>
    public string AnalyzerApiBasePath
    {
        get => !string.IsNullOrWhiteSpace(_analyzerApiBasePath) ? _analyzerApiBasePath : EnvironmentNames.IsIntegration(Environment)
                                             ? "https://staging.svc-east.example"
                                             : "https://svc-east.example";
        set => _analyzerApiBasePath = value;
    }
    private string? _analyzerApiBasePath;
    public string ApiKey { get; set; } = string.Empty;
    /// <summary>
    /// Both sync intervals are nullable, so leaving them unset differs from setting them to zero.
    /// </summary>
    public int? ContentIssueSynchronizationQueryInterval { get; set; }
    public int? SeoSynchronizationQueryInterval { get; set; }
    public MetaTitleOptions MetaTitle { get; set; } = new();
    public MetaDescriptionOptions MetaDescription { get; set; } = new();
    public int CommandTimeout { get; set; } = DefaultCommandTimeout;
    public int IssueScanWriteBatchSize { get; set; } = DefaultIssueScanWriteBatchSize;
    public double IssueScanDutyCycle { get; set; } = DefaultIssueScanDutyCycle;
    public long MemoryCacheSizeLimitMiB { get; set; } = DefaultMemoryCacheSizeLimitMiB;
    /// <summary>
    /// Roles are kept as one comma-separated string; the default admin list is a subset of this
    /// editor list.
    /// </summary>
    public string AccessRoles { get; set; } = "WebEditors, CmsEditors, WebAdmins, CmsAdmins, Administrators";
    public string AdminAccessRoles { get; set; } = "WebAdmins, CmsAdmins, Administrators";
    /// <summary>
    /// The default dictionaries compare keys ignoring case, so a tool name matches whatever its
    /// case.
    /// </summary>
    public Dictionary<string, string> ChatToolAccessRoles { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> ChatToolGroupAccessRoles { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

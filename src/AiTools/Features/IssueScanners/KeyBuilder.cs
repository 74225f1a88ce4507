/*
 * Builds the string keys that match scan results with stored rows by joining identifying fields
 * with hyphens; two entities match exactly when every joined field prints the same.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal static class KeyBuilder
{
    public static string SiteKey(Guid siteDefinitionId, string language, SiteProfileCategory category)
    {
        // The category is written as its number, so category value 2 with language en gives
        // "{id}-en-2".
        return $"{siteDefinitionId}-{language}-{(int)category}";
    }

    public static string ContentKey(Guid siteDefinitionId, ContentIssue entity)
    {
        // Each provider may add one issue per attribute, so provider name and type are in the key
        return $"{siteDefinitionId}-{entity.OwnerContentId}-{entity.TargetContentId}-{entity.OwnerContentLanguage}-{entity.SourcePropertyName}-{entity.TargetPropertyName}-{entity.SourceContent}-{entity.ContentIssueType}-{entity.ProviderName}";
    }

    public static string PageKey(Guid siteDefinitionId, IssuePage entity)
    {
        return $"{siteDefinitionId}-{entity.ContentReferenceId}-{entity.Language}-{entity.ProviderName}";
    }
}

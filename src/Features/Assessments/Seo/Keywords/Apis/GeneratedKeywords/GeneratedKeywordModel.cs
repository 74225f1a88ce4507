/*
 * Carries a generated keyword to API clients. CreateFromEntity copies each field of a
 * GeneratedKeyword entity one to one, with no conversion or defaulting.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using System;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;

public class GeneratedKeywordModel
{
    public Guid Id { get; set; }
    public Guid AuditPageId { get; set; }
    public string Keyword { get; set; }
    public int ActualCount { get; set; }
    public int TargetCount { get; set; }
    /// <summary>
    /// Placement and role are plain ints here, so they are serialized as numbers.
    /// </summary>
    public int KeywordPlacement { get; set; }
    public int KeywordRole { get; set; }
    public int SortOrder { get; set; }

    /// <summary>
    /// Internal, so only code in this assembly builds models from entities.
    /// </summary>
    internal static GeneratedKeywordModel CreateFromEntity(GeneratedKeyword entity) =>
        new()
        {
            Id = entity.Id,
            AuditPageId = entity.AuditPageId,
            SortOrder = entity.SortOrder,
            Keyword = entity.Keyword,
            ActualCount = entity.ActualCount,
            TargetCount = entity.TargetCount,
            KeywordPlacement = entity.KeywordPlacement,
            KeywordRole = entity.KeywordRole
        };
}

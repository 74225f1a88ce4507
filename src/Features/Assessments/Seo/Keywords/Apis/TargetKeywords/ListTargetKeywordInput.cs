/*
 * A record that adds no members to TargetKeywordInputBase.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.TargetKeywords;

public record ListTargetKeywordInput : TargetKeywordInputBase;

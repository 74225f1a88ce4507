/*
 * Identifies a site definition and a language; as a record it compares by value.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal sealed record AnalyzerPageScope(Guid SiteDefinitionId, string Language);

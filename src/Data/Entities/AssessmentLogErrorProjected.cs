/*
 * Pairs a site profile and log type with a log's text.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class AssessmentLogErrorProjected
{
    public Guid SiteProfileId { get; set; }
    public int LogType { get; set; }
    public string Text { get; set; }
}

/*
 * Projection of a target keyword: its id, its text and its byte priority.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class TargetKeywordProjected
{
    public Guid Id { get; set; }
    public string Keyword { get; set; } = string.Empty;
    public byte Priority { get; set; }
}

/*
 * Key-value setting row: the Key names the setting, and the nullable Boolean, Integer, Decimal and
 * String columns hold its value.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class Settings : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsSettings";

    public string Key { get; set; } = string.Empty;
    public bool? Boolean { get; set; }
    public int? Integer { get; set; }
    public decimal? Decimal { get; set; }
    public string String { get; set; }
}

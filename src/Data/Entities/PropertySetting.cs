/*
 * Maps a target property on a content type, given by its Guid, to the source property it draws
 * from; the source name defaults to empty.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class PropertySetting : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsPropertySetting";

    public Guid ContentTypeGuid { get; set; }
    public string TargetPropertyName { get; set; }
    public string SourcePropertyName { get; set; } = string.Empty;
}

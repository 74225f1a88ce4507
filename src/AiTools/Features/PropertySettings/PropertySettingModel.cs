/*
 * Defines the data shapes for property settings: the model returned to clients, the create and
 * update inputs that share one base, and empty response subclasses. Those subclasses give each
 * endpoint its own named type over the generic list and result wrappers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.PropertySettings;

public class PropertySettingModel
{
    public Guid Id { get; set; }
    public int ContentTypeId { get; set; }
    public Guid ContentTypeGuid { get; set; }
    public string SourcePropertyName { get; set; } = string.Empty;
    public string TargetPropertyName { get; set; } = string.Empty;
    public string ContentTypeName { get; set; } = string.Empty;
}

public class ListPropertySettingsResponse : ListResponse<PropertySettingModel>
{

}

public abstract class PropertySettingInputBase
{
    [Required] public string SourcePropertyName { get; set; } = null!;
    public string? TargetPropertyName { get; set; }
    /// <summary>
    /// The type is nullable so that a missing value stays null and fails [Required]. A plain Guid
    /// would instead bind to Guid.Empty and pass.
    /// </summary>
    [Required] public Guid? ContentTypeGuid { get; set; } = null!;
}

public class CreatePropertySettingInput : PropertySettingInputBase
{

}

public class CreatePropertySettingResponse : ResultDataResponse<PropertySettingModel>
{

}

public class UpdatePropertySettingInput : PropertySettingInputBase
{
    [NotMapped]
    [JsonIgnore]
    public Guid Id { get; set; }
}

public class UpdatePropertySettingResponse : ResultDataResponse<PropertySettingModel>
{

}

public class DeletePropertySettingResponse : ResultDataResponse<Guid>
{

}

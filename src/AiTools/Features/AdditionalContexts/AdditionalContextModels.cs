/*
 * Data shapes for additional AI contexts: the model returned to clients, the create and update
 * requests that share one base, and the response types over the shared list and result wrappers.
 * AiInstructions names the instructions (AiInstructions constants, e.g. "Meta Title") a context is
 * added to; the entity stores them as one comma-separated string.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;

public class AdditionalContextModel
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public List<string> AiInstructions { get; set; } = [];
    public int SortOrder { get; set; }
    public bool IsDisabled { get; set; }
}

public abstract class AdditionalContextRequestBase
{
    [Required] public string Name { get; set; } = null!;
    [Required] public string Content { get; set; } = null!;
    public List<string> AiInstructions { get; set; } = [];
    public int SortOrder { get; set; }
    public bool IsDisabled { get; set; }
}

public class CreateAdditionalContextRequest : AdditionalContextRequestBase
{
}

public class UpdateAdditionalContextRequest : AdditionalContextRequestBase
{
    /// <summary>
    /// Taken from the route, not the body.
    /// </summary>
    [JsonIgnore]
    public Guid Id { get; set; }
}

public class ListAdditionalContextResponse : ListResponse<AdditionalContextModel>
{
}

public class GetAdditionalContextResponse : ResultDataResponse<AdditionalContextModel>
{
}

public class CreateAdditionalContextResponse : ResultDataResponse<AdditionalContextModel>
{
}

public class UpdateAdditionalContextResponse : ResultDataResponse<AdditionalContextModel>
{
}

public class DeleteAdditionalContextResponse : ResultDataResponse<Guid>
{
}

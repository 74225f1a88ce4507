/*
 * Request and response shapes for suggesting, editing, holding and approving the text of one
 * content issue. Every input's Id is excluded from JSON, so callers set it outside the body, and
 * each response wraps one ContentIssueModel.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public class SuggestTextInput
{
    [JsonIgnore]
    public Guid Id { get; set; }

    [JsonIgnore]
    public bool ShouldPublish { get; set; }
}

public class SuggestTextResponse : ResultDataResponse<ContentIssueModel>;

public class UpdateInputBase
{
    [JsonIgnore]
    public Guid Id { get; set; }
}

public class EditInput : UpdateInputBase
{
    public string Text { get; set; }
}

public class EditResponse : ResultDataResponse<ContentIssueModel>;

public class HoldInput : UpdateInputBase
{
    public string Text { get; set; }
}

public class HoldResponse : ResultDataResponse<ContentIssueModel>;

public class ApproveInput : UpdateInputBase
{
    /// <summary>
    /// Approval text is marked required for data-annotation validation, unlike the edit and hold
    /// inputs.
    /// </summary>
    [Required]
    public string Text { get; set; }
}

public class ApproveResponse : ResultDataResponse<ContentIssueModel>;

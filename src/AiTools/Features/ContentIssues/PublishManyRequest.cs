/*
 * A batch publish request is a plain list of items, and each one publishes either its given Text
 * or, with UseSuggestedText, the stored suggestion.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public class PublishManyInput : List<PublishItem>;

public class PublishManyResponse : ListResponse<ContentIssueModel>;

public class PublishItem
{
    public Guid Id { get; set; }
    public string Text { get; set; }
    public bool UseSuggestedText { get; set; }
}

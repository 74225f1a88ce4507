/*
 * A content issue whose FAQ suggestions travel as the Faqs list; SuggestedText stays in memory but
 * is left out of JSON.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public record FaqContentIssueModel : ContentIssueModel
{
    private string? _suggestedText;
    private IEnumerable<FaqModel> _faqs = [];

    [JsonIgnore]
    public override string? SuggestedText
    {
        get => _suggestedText;
        set => _suggestedText = value!;
    }

    public IEnumerable<FaqModel> Faqs
    {
        get => _faqs;
        set => _faqs = value;
    }
}

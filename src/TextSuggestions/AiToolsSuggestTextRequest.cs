/*
 * Carries one AI suggestion request: prompt text, optional source content or base64 image,
 * instruction labels and a request id.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public record AiToolsSuggestTextRequest()
{
    public AiServiceType AiServiceType { get; init; }
    
    public string RequestId { get; init; }
    
    public string Text { get; set; } = string.Empty;
    
    public string Content { get; set; }

    public string Image { get; set; }

    public string InstructionType { get; set; }
    
    public string Instruction { get; set; }
    
    public bool IsInteractive { get; set; }
    
    /// <summary>
    /// Excluded from System.Text.Json output.
    /// </summary>
    [JsonIgnore]
    public string ImageName { get; set; }
}

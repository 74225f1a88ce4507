/*
 * A lock request sets the Locked flag; its Id also comes from the route.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class LockFaqInput : InputBase
{
    [JsonIgnore]
    public Guid Id { get; set; }
    public bool Locked { get; set; }
}

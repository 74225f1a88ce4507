/*
 * A restore request names its FAQ only through the route Id.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class RestoreFaqInput : InputBase
{
    [JsonIgnore]
    public Guid Id { get; set; }
}

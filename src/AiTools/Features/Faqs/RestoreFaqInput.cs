/*
 * A restore request names its FAQ only through the route Id.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class RestoreFaqInput : InputBase
{
    [JsonIgnore]
    public Guid Id { get; set; }
}

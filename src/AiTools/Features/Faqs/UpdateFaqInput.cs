/*
 * An update request adds the target Id, which the controller fills from the route.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class UpdateFaqInput : UpsertFaqInput
{
    [JsonIgnore]
    public Guid Id { get; set; }
}

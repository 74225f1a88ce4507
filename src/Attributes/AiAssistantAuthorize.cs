/*
 * Authorization attribute that requires the AiAssistantPolicy policy, which AddAuthorization
 * registers under that name.
 */
using Microsoft.AspNetCore.Authorization;

namespace Dorvatix.CMS.AiAssistant.Attributes;

public class AiAssistantAuthorize : AuthorizeAttribute
{
    public AiAssistantAuthorize()
    {
        Policy = "AiAssistantPolicy";
    }
}

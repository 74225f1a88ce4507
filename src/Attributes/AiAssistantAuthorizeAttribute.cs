/*
 * Protects endpoints with the add-on's policy, or with its admin policy when requireAdmin is true.
 */
using Microsoft.AspNetCore.Authorization;

namespace Dorvatix.CMS.AiAssistant.Attributes;

public class AiAssistantAuthorizeAttribute : AuthorizeAttribute
{
    public AiAssistantAuthorizeAttribute(bool requireAdmin = false)
    {
        Policy = requireAdmin ? "Dorvatix.CMS.AiAssistant.Admin" : "Dorvatix.CMS.AiAssistant";
    }
}

/*
 * Checks permission on a content item, and the principal argument defaults to null when it is
 * omitted.
 */
using EPiServer.Core;
using System.Security.Principal;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions;

public interface IPermissionEvaluator
{
    bool HasPermission(IContent ownerContent, IPrincipal? principal = null);
}

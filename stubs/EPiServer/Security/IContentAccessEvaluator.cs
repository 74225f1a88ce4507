// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Security.Principal;
using EPiServer.Core;

namespace EPiServer.Security;

public interface IContentAccessEvaluator
{
    bool HasAccess(IContent content, IPrincipal principal, AccessLevel access);
}

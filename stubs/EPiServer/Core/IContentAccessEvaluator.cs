// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Security.Principal;
using EPiServer.Security;
namespace EPiServer.Core;

public interface IContentAccessEvaluator
{
    bool HasAccess(IContent content, IPrincipal? principal, AccessLevel access);
}

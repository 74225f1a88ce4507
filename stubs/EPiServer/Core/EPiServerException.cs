// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public class EPiServerException : Exception
{
    public EPiServerException(string message) : base(message) { }
}

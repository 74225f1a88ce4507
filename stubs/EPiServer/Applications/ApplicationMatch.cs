// Part of the CMS stand-in (EPiServer.*): the result of finding an application by host name.
namespace EPiServer.Applications;

public class ApplicationMatch
{
    public ApplicationMatch(Application application, bool isWildcard)
    {
        Application = application;
        IsWildcard = isWildcard;
    }

    /// <summary>The application found; null when none serves the host.</summary>
    public Application Application { get; }

    /// <summary>Whether the application was found through its wildcard host ("*").</summary>
    public bool IsWildcard { get; }
}

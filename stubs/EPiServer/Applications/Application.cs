// Part of the CMS stand-in (EPiServer.*): an application (site) the CMS serves.
namespace EPiServer.Applications;

public class Application
{
    public Application(string name)
    {
        Name = name;
        DisplayName = name;
    }

    /// <summary>Unique name of the application.</summary>
    public string Name { get; }

    public string DisplayName { get; set; }
}

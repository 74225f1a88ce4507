// Part of the CMS stand-in (EPiServer.*): one protected (edit-UI) module the site declares.
namespace EPiServer.Shell.Modules;

public class ModuleDetails
{
    public string Name { get; set; }

    /// <summary>Where the module's resources are served; "{rootpath}" and "{modulename}" are filled in.</summary>
    public string ResourcePath { get; set; }

    /// <summary>Assemblies of the module; empty means the assembly named like the module.</summary>
    public ICollection<string> Assemblies { get; } = new List<string>();
}

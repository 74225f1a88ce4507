// Part of the CMS stand-in (EPiServer.*): the protected (edit-UI) modules and where they are served.
namespace EPiServer.Shell.Modules;

public class ProtectedModuleOptions
{
    /// <summary>Root of the protected modules' URLs; "~" stands for the site root.</summary>
    public string RootPath { get; set; } = "~/EPiServer/";

    public ICollection<ModuleDetails> Items { get; } = new List<ModuleDetails>();
}

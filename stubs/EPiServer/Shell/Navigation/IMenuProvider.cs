// Part of the CMS stand-in (EPiServer.*): supplies items of the edit UI's menu.
namespace EPiServer.Shell.Navigation;

public interface IMenuProvider
{
    IEnumerable<MenuItem> GetMenuItems();
}

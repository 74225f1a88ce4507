// Part of the CMS stand-in (EPiServer.*): an entry of the edit UI's menu.
namespace EPiServer.Shell.Navigation;

public class MenuItem
{
    public MenuItem(string text, string path)
    {
        Text = text;
        Path = path;
    }

    public string Text { get; set; }

    /// <summary>Place in the menu tree, as "/global/cms/name".</summary>
    public string Path { get; set; }

    public string Url { get; set; }

    public int SortIndex { get; set; }

    /// <summary>Policy the user must meet to see the item; none when empty.</summary>
    public string AuthorizationPolicy { get; set; }
}

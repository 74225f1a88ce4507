// Part of the CMS stand-in (EPiServer.*): a menu entry that links to a URL.
namespace EPiServer.Shell.Navigation;

public class UrlMenuItem : MenuItem
{
    public UrlMenuItem(string text, string path, string url)
        : base(text, path)
    {
        Url = url;
    }
}

/*
 * Returns the fixed relative path of the shared shell layout view.
 */
namespace Dorvatix.CMS.AiAssistant.Helpers
{
    public static class ViewHelpers
    {
        public static string GetLayoutPath()
        {
            return "Shared/_ShellLayout.cshtml";
        }
    }
}

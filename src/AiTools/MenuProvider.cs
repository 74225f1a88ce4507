/*
 * Adds one admin menu entry for the add-on, pointing at the module's Default path and restricted
 * by an authorization policy. No entry is added when the assembly isn't a registered shell module.
 */
using System.Collections.Generic;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Navigation;

namespace Dorvatix.CMS.AiAssistant.AiTools
{
    [MenuProvider]
    public class MenuProvider : IMenuProvider
    {
        public IEnumerable<MenuItem> GetMenuItems()
        {
            var moduleTable = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<ModuleTable>();
            var assembly = this.GetType().Assembly;
            // Without a registered module there is no path to resolve, so the menu leaves the
            // entry out.
            if (!moduleTable.TryGetModule(assembly, out ShellModule module))
            {
                return [];
            }

            var modulePath = ModuleTable.ResolvePath(module, "Default");
            var menuItem = new UrlMenuItem("AI Assistant", "/global/cms/dorvatix-ai-assistant", modulePath)
            {
                SortIndex = 100,
                AuthorizationPolicy = "Dorvatix.CMS.AiAssistant",
            };
            return [menuItem];
        }
    }
}

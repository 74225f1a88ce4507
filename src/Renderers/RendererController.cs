/*
 * Renders one partial view whose name is fixed for each instance when it is constructed.
 */
using System.Web.Mvc;

namespace Dorvatix.CMS.AiAssistant.Renderers
{
   public class RendererController : Controller
    {
        private readonly string _viewName;

        public RendererController(string viewName)
        {
            _viewName = viewName;
        }

        public ActionResult Index()
        {
            // A null or empty name makes MVC look up a view named after the action instead.
            return PartialView(_viewName);
        }
    }
}

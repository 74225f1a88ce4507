using System.Web.Http;

namespace Dorvatix.CMS.AiAssistant
{
    public static class WebApiConfig
    {
        /// <summary>
        /// Routes need both controller and action, e.g. api/Dorvatix.CMS.AiAssistant/1/Prompt/Run.
        /// </summary>
        public static void Register(System.Web.Http.HttpConfiguration config)
        {
            // Web API routes  
            config.Routes.MapHttpRoute(
                name: "AiAssistant",
                routeTemplate: "api/Dorvatix.CMS.AiAssistant/1/{controller}/{action}"
            );
        }
    }
}

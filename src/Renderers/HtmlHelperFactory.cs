/*
 * Builds an IHtmlHelper that can render outside a normal MVC action by supplying the request state
 * a view would otherwise get from the pipeline. Create reads services from the current request,
 * builds route data that points at the content and its template controller, and wraps these in a
 * ViewContext whose output writer is the caller's TextWriter. The helper is contextualized last,
 * so anything rendered through it lands in that writer. A live HttpContext is required.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System.IO;

namespace Dorvatix.CMS.AiAssistant.Renderers;

/// <summary>
/// Factory that creates an <see cref="IHtmlHelper"/> using current HttpContext configuration.
/// </summary>
public class HtmlHelperFactory : IHtmlHelperFactory
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Initializes factory with a http context accessor.
    /// </summary>
    /// <param name="httpContextAccessor">Context accessor</param>
    public HtmlHelperFactory(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Creates an <see cref="IHtmlHelper"/> using current HttpContext configuration.
    /// </summary>
    /// <param name="content">Content</param>
    /// <param name="templateModel">Template model</param>
    /// <param name="language">Language name</param>
    /// <param name="textWriter">Text output</param>
    /// <returns>If successful an <see cref="IHtmlHelper"/>; otherwise null</returns>
    public IHtmlHelper Create(
        IContent content,
        TemplateModel templateModel,
        string language,
        TextWriter textWriter,
        string[] templateTags = null)
    {
        // Services come from RequestServices, so without an active request there is nothing to
        // build and null is returned.
        if (_httpContextAccessor.HttpContext == null)
            return null;

        RouteData routeData = CreateRouteData(content, templateModel, language);
        // GetRequiredService throws if any of these services is not registered, rather than
        // returning null.
        IModelMetadataProvider modelMetadataProvider = _httpContextAccessor.HttpContext.RequestServices.GetRequiredService<IModelMetadataProvider>();
        ITempDataProvider tempDataProvider = _httpContextAccessor.HttpContext.RequestServices.GetRequiredService<ITempDataProvider>();
        IHtmlHelper htmlHelper = _httpContextAccessor.HttpContext.RequestServices.GetRequiredService<IHtmlHelper>();
        // The action descriptor is empty and the view is a do-nothing RendererView; only the route
        // data, view data, temp data and writer carry real state.
        ViewContext viewContext = new ViewContext
        (
            new ActionContext(_httpContextAccessor.HttpContext, routeData, new ControllerActionDescriptor()),
            new RendererView(),
            new ViewDataDictionary(modelMetadataProvider, new ModelStateDictionary()),
            new TempDataDictionary(_httpContextAccessor.HttpContext, tempDataProvider),
            textWriter,
            new HtmlHelperOptions()
        );

        ((IViewContextAware) htmlHelper).Contextualize(viewContext);

        return htmlHelper;
    }

    private RouteData CreateRouteData(IContent content, TemplateModel templateModel, string language)
    {
        RouteData routeData = new RouteData();
        // The controller name follows the MVC convention, so a template named StartPageController
        // becomes StartPage. Replace removes every occurrence of the word, not only a trailing
        // suffix.
        routeData.Values.Add("controller", templateModel.Name.Replace("Controller", string.Empty));
        routeData.Values.Add("action", "Index");
        routeData.Values.Add("language", language);
        routeData.Values.Add("currentContent", content);

        // TemplateType can be null, so this key is added only when a type is present.
        if(templateModel.TemplateType != null)
            routeData.Values.Add("controllerType", templateModel.TemplateType);

        // The node token carries the content reference, and contextmode is set to Default rather
        // than Edit or Preview.
        routeData.DataTokens["node"] = content.ContentLink;
        routeData.DataTokens["contextmode"] = ContextMode.Default;

        return routeData;
    }
}

/*
 * Supplies the view object that ViewContext requires. RenderAsync writes nothing and completes at
 * once, and Path only returns the class name, so all output comes from the content renderer.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Renderers;

/// <summary>
/// Generic view class that can be used rendering html.
/// </summary>
public class RendererView : IView
{
    /// <summary>
    /// Renders a the HTML content
    /// </summary>
    /// <param name="context">The current context to be rendered</param>
    /// <returns><see cref="Task.CompletedTask"/></returns>
    public Task RenderAsync(ViewContext context)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Path to the view to render. Not used by this implementation.
    /// </summary>
    public string Path => nameof(RendererView);
}

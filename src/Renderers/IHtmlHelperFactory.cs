using EPiServer.Core;
using EPiServer.DataAbstraction;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.IO;

namespace Dorvatix.CMS.AiAssistant.Renderers;

/// <summary>
/// Factory that creates an <see cref="IHtmlHelper"/> using current HttpContext configuration.
/// </summary>
public interface IHtmlHelperFactory
{
    /// <summary>
    /// Creates an <see cref="IHtmlHelper"/> using current HttpContext configuration.
    /// </summary>
    /// <param name="content">Content</param>
    /// <param name="templateModel">Template model</param>
    /// <param name="language">Language name</param>
    /// <param name="textWriter">Text output</param>
    /// <returns>If successful an <see cref="IHtmlHelper"/>; otherwise null</returns>
    IHtmlHelper Create(IContent content, TemplateModel templateModel, string language, TextWriter textWriter, string[] templateTags = null);
}

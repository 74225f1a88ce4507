/*
 * Renders a content item through its MVC partial template into an in-memory string instead of the
 * HTTP response. ResolveTemplate picks the template, the injected IHtmlHelperFactory builds a
 * helper bound to a StringWriter, and the CMS content renderer writes into that writer, whose text
 * is returned.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Web;
using EPiServer.Web;
using EPiServer.Web.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.IO;

namespace Dorvatix.CMS.AiAssistant.Renderers;

/// <summary>
/// A renderer that renders content items in an MVC-like context.
/// </summary>
internal class AiContentRenderer
{
    private readonly EPiServer.Web.Mvc.IContentRenderer _contentRenderer;
    private readonly ITemplateResolver _templateResolver;
    private readonly IHtmlHelperFactory _htmlHelperFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="AiContentRenderer"/> class.
    /// </summary>
    public AiContentRenderer(EPiServer.Web.Mvc.IContentRenderer contentRenderer, ITemplateResolver templateResolver, IHtmlHelperFactory htmlHelperFactory)
    {
        _contentRenderer = contentRenderer;
        _templateResolver = templateResolver;
        _htmlHelperFactory = htmlHelperFactory;
    }

    public string RenderAsStrings(IContent content, LanguageSelector languageSelector, string[] templateTags = null)
    {
        // A null template means no MvcPartial template is registered for this content type and tag
        // set, so null is returned and nothing is rendered.
        TemplateModel templateModel = ResolveTemplate(content, templateTags);
        if (templateModel == null)
            return null;

        using StringWriter textWriter = new StringWriter();
        IHtmlHelper helper = _htmlHelperFactory.Create(content, templateModel, languageSelector.Language.Name, textWriter);
        if (helper == null)
            return null;
        // Blocks until rendering finishes, because the writer's text is only read afterwards.
        _contentRenderer.RenderAsync(helper, content, templateModel).GetAwaiter().GetResult();

        return textWriter.ToString();
    }

    private TemplateModel ResolveTemplate(IContent content, IEnumerable<string> templateTags = null)
    {
        // GetOriginalType makes the lookup use the declared content type rather than a runtime
        // proxy type.
        return _templateResolver.Resolve(content, content.GetOriginalType(), TemplateTypeCategories.MvcPartial, templateTags);
    }
}

/*
 * Serves the add-on's main view to users who pass the named authorization policy, hidden from API
 * exploration and version-neutral. Index sets the language cookie on the response before returning
 * the view.
 */
using Asp.Versioning;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Controllers;

[Authorize(Policy = "Dorvatix.CMS.AiAssistant")]
[ApiExplorerSettings(IgnoreApi = true)]
[ApiVersionNeutral]
public class DefaultController : Controller
{
    private readonly CookiesService _cookiesService;

    public const string Name = "Default";

    public DefaultController(CookiesService cookiesService)
    {
        _cookiesService = cookiesService;
    }

    [HttpGet]
    public IActionResult Index()
    {
        _cookiesService.AddLanguageCookie(Response.Cookies);
        return View();
    }
}

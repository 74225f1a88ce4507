/*
 * Writes the editor's current UI language into a cookie so that client code can read it.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure.Cookies;

using System;
using Localization;
using Microsoft.AspNetCore.Http;

public class CookiesService
{
    private ILocalizationService _localizationService;
    public const string LanguageCookieName = "UserPreferredLanguage";
    public const string DefaultLanguage = "en";

    public CookiesService(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    public void AddLanguageCookie(IResponseCookies cookies)
    {
        // The cookie lasts one day from the UTC time of writing and is sent only on same-site
        // requests; each call rewrites it with whatever language is current.
        cookies.Append(LanguageCookieName, _localizationService.GetUiLanguage(), new CookieOptions
                                                                {
                                                                    Expires = DateTime.UtcNow.AddDays(1),
                                                                    SameSite = SameSiteMode.Strict
                                                                });
    }
}

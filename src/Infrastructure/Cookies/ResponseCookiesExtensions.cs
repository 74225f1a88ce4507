/*
 * Lets an HttpCookie be added to response cookies in one call by passing its name, value and
 * options to Append.
 */
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Cookies;

internal static class ResponseCookiesExtensions
{
    public static void Add(this IResponseCookies cookies, HttpCookie httpCookie)
    {
        cookies.Append(httpCookie.Name, httpCookie.Value, httpCookie.CookieOptions);
    }
}

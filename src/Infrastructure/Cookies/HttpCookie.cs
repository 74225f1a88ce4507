/*
 * Holds a cookie's name, value and options together; both strings start empty and the options
 * start at their defaults.
 */
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Cookies;

public class HttpCookie
{
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public CookieOptions CookieOptions { get; set; } = new CookieOptions();
}

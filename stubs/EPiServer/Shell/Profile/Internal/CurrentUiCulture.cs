// Part of the CMS stand-in (EPiServer.*): the edit-UI language of a user, from the site's settings.
using System.Globalization;
using Microsoft.Extensions.Configuration;

namespace EPiServer.Shell.Profile.Internal;

/// <summary>
/// Reads "EPiServer:Cms:UiCultures:{userName}" (e.g. "sv"), then "EPiServer:Cms:UiCulture", and
/// otherwise gives the request's UI culture.
/// </summary>
public class CurrentUiCulture(IConfiguration configuration) : ICurrentUiCulture
{
    public CultureInfo Get(string userName)
    {
        var name = (string.IsNullOrEmpty(userName) ? null : configuration[$"EPiServer:Cms:UiCultures:{userName}"])
                   ?? configuration["EPiServer:Cms:UiCulture"];
        return string.IsNullOrEmpty(name) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(name);
    }
}

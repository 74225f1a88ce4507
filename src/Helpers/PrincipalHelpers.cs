/*
 * Reads the user's id, email and username from a principal, falling back to the CMS current
 * principal when none is passed. Each value comes from an ordered list of claim types, taking the
 * first claim with a non-blank value, so earlier types win. The email-or-username value can also
 * be returned as base64 of its UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using EPiServer.Security;

namespace Dorvatix.CMS.AiAssistant.Helpers;

public static class PrincipalHelpers
{
    private static readonly string[] _userIdClaimTypes =
    {
        ClaimTypes.NameIdentifier,
        "sub",
        "http://schemas.microsoft.com/identity/claims/objectidentifier",
        "oid",
    };

    private static readonly string[] _usernameClaimTypes =
    {
        "preferred_username",
        "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn",
        "upn",
        "unique_name",
    };
    private static readonly string[] _emailClaimTypes =
    {
        ClaimTypes.Email,
        "email"
    };

    /// <summary>
    /// Never returns null: falls back to the username when email is blank, and to an empty string
    /// when that is null too.
    /// </summary>
    public static string GetEmailOrUsername(IPrincipal principal = null)
    {
        var email = GetEmail(principal);
        return string.IsNullOrWhiteSpace(email) ? GetUsername(principal) ?? string.Empty : email;
    }

    public static string GetEmail(IPrincipal principal = null)
    {
        if (GetPrincipal(principal) is not ClaimsPrincipal claimsPrincipal)
        {
            return null;
        }

        return FindFirstValue(claimsPrincipal, _emailClaimTypes);
    }

    /// <summary>
    /// A principal without claims gives only Identity.Name. A claims principal tries the Name
    /// claim, then a non-blank Identity.Name, then the other username claims in order.
    /// </summary>
    public static string GetUsername(IPrincipal principal = null)
    {
        var resolvedPrincipal = GetPrincipal(principal);
        if (resolvedPrincipal is not ClaimsPrincipal claimsPrincipal)
        {
            return resolvedPrincipal?.Identity?.Name;
        }

        var identityName = claimsPrincipal.Identity?.Name;
        return FindFirstValue(claimsPrincipal, [ClaimTypes.Name])
               ?? (string.IsNullOrWhiteSpace(identityName) ? null : identityName)
               ?? FindFirstValue(claimsPrincipal, _usernameClaimTypes);
    }

    public static string GetUserId(IPrincipal principal = null)
    {
        if (GetPrincipal(principal) is not ClaimsPrincipal claimsPrincipal)
        {
            return null;
        }

        return FindFirstValue(claimsPrincipal, _userIdClaimTypes);
    }

    public static string GetEmailOrUsernameAsBase64(IPrincipal principal = null)
    {
        var username = GetEmailOrUsername(principal);
        return GetEmailOrUsernameAsBase64(username);
    }

    /// <summary>
    /// Null or empty input is returned unchanged. Example: "ab" becomes "YWI=".
    /// </summary>
    public static string GetEmailOrUsernameAsBase64(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            var textBytes = Encoding.UTF8.GetBytes(value);
            return Convert.ToBase64String(textBytes);
        }

        return value;
    }

    private static IPrincipal GetPrincipal(IPrincipal principal)
    {
        return principal ?? PrincipalInfo.CurrentPrincipal;
    }

    private static string FindFirstValue(ClaimsPrincipal claimsPrincipal, IEnumerable<string> claimTypes)
    {
        return claimTypes
            .Select(type => claimsPrincipal.FindFirst(type)?.Value)
            .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
    }
}

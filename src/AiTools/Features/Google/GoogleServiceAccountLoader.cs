/*
 * Serves configured Google service accounts and builds credentials for them. Accounts are matched
 * by client email, ignoring case. Each credential is scoped for read-only Search Console plus one
 * Analytics Admin scope, created once per email, and kept in a concurrent cache for the loader's
 * lifetime.
 */
using System.Collections.Concurrent;
using Dorvatix.CMS.AiAssistant.Configuration;
using Google.Analytics.Admin.V1Beta;
using Google.Apis.Auth.OAuth2;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google;

internal class GoogleServiceAccountLoader : IGoogleServiceAccountLoader
{
    private readonly DorvatixOptions _options;
    private readonly ConcurrentDictionary<string, GoogleCredential> _googleSearchConsoleCredentials;

    public GoogleServiceAccountLoader(DorvatixOptions options)
    {
        _options = options;
        _googleSearchConsoleCredentials = new ConcurrentDictionary<string, GoogleCredential>();
    }

    public IEnumerable<string> GetClientEmails()
    {
        return _options.GoogleServices.Accounts.Select(x => x.ClientEmail);
    }

    public GoogleServiceAccountOptions? GetAccount(string clientEmail)
    {
        return _options.GoogleServices.Accounts.FirstOrDefault(x => x.ClientEmail.Equals(clientEmail, StringComparison.OrdinalIgnoreCase));
    }

    public GoogleCredential? GetCredential(string clientEmail)
    {
        // The cache uses the dictionary's default case-sensitive comparer while GetAccount ignores
        // case, so "A@x" and "a@x" get separate cached credentials for the same account.
        if (_googleSearchConsoleCredentials.TryGetValue(clientEmail, out var credential))
        {
            return credential;
        }

        credential = CreateCredential(clientEmail);
        // An unknown email returns null and is not cached, so every later call repeats the account
        // lookup.
        if (credential is null)
        {
            return null;
        }

        // If two threads build a credential at once, TryAdd keeps the first one stored; the other
        // thread still returns its own instance.
        _googleSearchConsoleCredentials.TryAdd(clientEmail, credential);
        return credential;
    }

    private GoogleCredential? CreateCredential(string clientEmail)
    {
        return CreateCredential(clientEmail, new[]
        {
            global::Google.Apis.SearchConsole.v1.SearchConsoleService.Scope.WebmastersReadonly,
            AnalyticsAdminServiceClient.DefaultScopes[1]
        });
    }

    private GoogleCredential? CreateCredential(string clientEmail, IEnumerable<string> scopes)
    {
        var account = GetAccount(clientEmail);
        if (account is null)
        {
            return null;
        }

        var serviceAccountCredential = new ServiceAccountCredential.Initializer(account.ClientEmail, _options.GoogleServices.TokenServerUrl)
        {
            Scopes = scopes
        };

        // Keys held as single-line text with escaped \n or \r sequences are turned back into real
        // line breaks before FromPrivateKey parses them.
        var privateKey = NormalizePrivateKey(account.PrivateKey);
        return GoogleCredential.FromServiceAccountCredential(new ServiceAccountCredential(serviceAccountCredential.FromPrivateKey(privateKey)));
    }

    private static string NormalizePrivateKey(string privateKey)
    {
        return privateKey.Replace("\\n", "\n").Replace("\\r", "\r");
    }
}

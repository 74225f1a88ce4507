/*
 * Google settings: an OAuth switch, a service account list, which is empty by default, and the
 * token endpoint the service accounts sign in at.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public class GoogleServicesOptions
{
    public bool UseOAuth { get; set; }
    public IEnumerable<GoogleServiceAccountOptions> Accounts { get; set; } = [];
    public string TokenServerUrl { get; set; } = "https://oauth2.googleapis.com/token";
}

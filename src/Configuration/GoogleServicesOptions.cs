/*
 * Google settings: an OAuth switch and a service account list, which is empty by default.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public class GoogleServicesOptions
{
    public bool UseOAuth { get; set; }
    public IEnumerable<GoogleServiceAccountOptions> Accounts { get; set; } = [];
}

/*
 * Reads Google service accounts keyed by client email. It lists the emails, and for one email it
 * returns that account's options or a GoogleCredential.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using Google.Apis.Auth.OAuth2;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google;

public interface IGoogleServiceAccountLoader
{
    IEnumerable<string> GetClientEmails();
    GoogleServiceAccountOptions GetAccount(string clientEmail);
    GoogleCredential GetCredential(string clientEmail);
}

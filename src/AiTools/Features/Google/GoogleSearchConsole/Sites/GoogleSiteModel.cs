/*
 * One Search Console site together with the email it was reached through, either an OAuth
 * connection's email or a service-account client email.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;

public record GoogleSiteModel
{
    private string _email = string.Empty;
    private string _subject = string.Empty;
    private string _url = string.Empty;

    public string Email
    {
        get => _email;
        set => _email = value;
    }

    public string Subject
    {
        get => _subject;
        set => _subject = value;
    }

    public string Url
    {
        get => _url;
        set => _url = value;
    }
}

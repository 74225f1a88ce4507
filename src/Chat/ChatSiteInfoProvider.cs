/*
 * Writes the site section of the chat's system instructions: the current CMS site's name, address
 * and start page, and the page the editor attached to the message, if any.
 */
using System.Text;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatSiteInfoProvider(IUnifiedApplicationRepository applicationRepository) : IChatSiteInfoProvider
{
    public async Task<string> GetSectionAsync(ChatToolExecutionContext context, CancellationToken cancellationToken)
    {
        var site = await applicationRepository.GetAsync(context.SiteDefinitionId);
        if (site is null)
            return string.Empty;

        var section = new StringBuilder("[Current Site]\n");
        section.Append("Name: ").Append(site.DisplayName).Append('\n');
        if (site.Url is not null)
            section.Append("URL: ").Append(site.Url).Append('\n');
        if (site.EntryPoint is not null)
            section.Append("Start page content ID: ").Append(site.EntryPoint.ID).Append('\n');
        if (context.PageContext is { ContentId.Length: > 0 } page)
            section.Append("The editor attached the CMS page with content ID ").Append(page.ContentId)
                .Append(" in language '").Append(page.Language).Append("' to this message; tools that read the current page use it.\n");

        return section.ToString().TrimEnd();
    }
}

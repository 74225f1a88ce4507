/*
 * An issue page row from a numbered query result. RowNumber gives its position in the result, and
 * the nullable PreviousId and NextId hold its neighbours' Ids so a view can step between pages.
 */
using EPiServer.Core;
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class IssuePageProjected
{
    public Guid Id { get; set; }
    public Guid? PreviousId { get; set; }
    public int ContentReferenceId { get; set; }
    public string Language { get; set; } = string.Empty;
    public string PageName { get; set; } = string.Empty;
    public Guid? NextId { get; set; }
    public Guid SiteProfileId { get; set; }
    public int RowNumber { get; set; }
    public string ProviderName { get; set; }

    public ContentReference GetContentReference()
    {
        return new(ContentReferenceId) {ProviderName = ProviderName};
    }
}

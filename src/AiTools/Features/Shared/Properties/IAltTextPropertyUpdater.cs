/*
 * Writes generated alt text for a content issue back into the content's source or target property.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

internal interface IAltTextPropertyUpdater
{
    void UpdateProperty(IContent content, object sourceData, ContentIssue contentIssue, string altText);
}

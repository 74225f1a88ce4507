/*
 * Writes generated alt text back into content for a stored ContentIssue, choosing the path by the
 * kind of source value. For rich text, the alt attribute is set on the image that matches the
 * issue's SourceContent, and the whole XhtmlString is saved to the source property. Any other
 * value puts the text into the separate target property, which must still be empty. Both paths
 * save through IPropertyUpdater, using the issue's owner language and content type.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using HtmlAgilityPack;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Helpers;
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

using System.Text.Encodings.Web;
using EPiServer.Core.Html;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.ServiceLocation;

internal class AltTextPropertyUpdater : IAltTextPropertyUpdater
{
    private readonly IPropertyUpdater _propertyUpdater;

    public AltTextPropertyUpdater(IPropertyUpdater propertyUpdater)
    {
        _propertyUpdater = propertyUpdater;
    }

    public void UpdateProperty(
        IContent content,
        object sourceData,
        ContentIssue contentIssue,
        string altText)
    {
        switch (sourceData)
        {
            case XhtmlString xhtmlString:
                // Without SourceContent there is no way to pick the image inside the rich text, so
                // the update is rejected with a ValidationException.
                if(string.IsNullOrEmpty(contentIssue.SourceContent))
                {
                    throw new ValidationException("Invalid source content link.");
                }

                // The helper's returned value replaces the local, and that returned value is what
                // gets saved.
                xhtmlString = XhtmlStringHelpers.AddOrUpdateAltText(
                    xhtmlString,
                    contentIssue.SourceContent,
                    altText);
                _propertyUpdater.UpdatePropertyValue(content, contentIssue.OwnerContentLanguage,
                    contentIssue.ContentTypeGuid,
                    contentIssue.SourcePropertyName, xhtmlString);
                break;
            default:
                if(contentIssue.TargetPropertyName == null)
                {
                    throw new AiAssistantException("The target property name must be specified.");
                }

                // Refuses to overwrite, so a target property that already holds a value raises an
                // error instead of being replaced.
                if(content.Property[contentIssue.TargetPropertyName]?.Value != null)
                {
                    throw new AiAssistantException($"The image already has alt text.");
                }

                _propertyUpdater.UpdatePropertyValue(content, contentIssue.OwnerContentLanguage, contentIssue.ContentTypeGuid,
                    contentIssue.TargetPropertyName, altText);
                break;
        }
    }
}

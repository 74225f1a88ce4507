/*
 * Applies text inputs to a content item's properties in the owner language, with a dictionary of
 * XhtmlString values passed alongside, and returns a list of results.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using EPiServer.Core;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

public interface ITextPropertyUpdater
{
    List<IUpdateTextPropertyResult> UpdateProperties(
        IContent content,
        string ownerContentLanguage,
        IEnumerable<IUpdateTextPropertyInput> propertyInputs,
        Dictionary<string, XhtmlString> xhtmlStrings);
}

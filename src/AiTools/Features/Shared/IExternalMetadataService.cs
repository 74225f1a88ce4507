/*
 * Exposes a named external provider's current text for a page, looked up by the content GUID and a
 * language string.
 */
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public interface IExternalMetadataService
{
    string ProviderName { get; }

    /// <summary>
    /// Returns the current provider text for a page content GUID and language.
    /// </summary>
    string GetCurrentText(Guid contentGuid, string language);
}

/*
 * Defines a read-only input that ties a content issue to the name of the property to write and the
 * text to put there.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

/// <summary>
/// Input for updating text related content properties
/// </summary>
public interface IUpdateTextPropertyInput
{
    ContentIssue ContentIssue { get; }
    string PropertyName { get; }
    string Text { get; }
}

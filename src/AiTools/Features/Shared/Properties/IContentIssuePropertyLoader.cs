/*
 * Loads the content issue properties for the issue types passed in. The params array lets callers
 * list any number of types inline.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

/// <summary>
/// Loads content properties relevant for status AI issues.
/// </summary>
public interface IContentIssuePropertyLoader
{
    IEnumerable<ContentIssueProperty> Load(params ContentIssueType[] contentIssueTypes);
}

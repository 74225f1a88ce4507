/*
 * Generation type the scanner stores on an issue it finds already resolved: the analyzer tags
 * such issues GenerationType.Existing, and open ones with no generation type (null).
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal static class IssueGenerationType
{
    public const int Created = (int)GenerationType.Existing;
}

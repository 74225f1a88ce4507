/*
 * Stored record holding a named block of content with AI instructions, plus a sort order and a
 * disabled flag. TableName gives its table.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class AdditionalContext : BaseEntity
{
    public const string TableName = "tblDorvatixAiToolsAdditionalContexts";

    public int SortOrder { get; set; }

    public bool IsDisabled { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Content { get; set; } = string.Empty;

    public string AiInstructions { get; set; } = string.Empty;
}

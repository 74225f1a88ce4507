/*
 * One CSV row of a target keyword import, the parser's result, and the counts an import reports.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.File;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

public class TargetKeywordImportRow
{
    public int RowNumber { get; set; }
    public string Url { get; set; } = string.Empty;
    public List<string> Keywords { get; set; } = [];
    public KeywordPriority Priority { get; set; }
}

internal class TargetKeywordImportParseResult : ImportParseResult<TargetKeywordImportRow>
{
}

public class TargetKeywordImportSummary
{
    public int ImportedRows { get; set; }
    public int SkippedRows { get; set; }
    public int CreatedKeywords { get; set; }
    public int SkippedKeywords { get; set; }
    public int RemovedKeywords { get; set; }
    public List<ImportSkippedRow> SkippedRowDetails { get; set; } = [];
}

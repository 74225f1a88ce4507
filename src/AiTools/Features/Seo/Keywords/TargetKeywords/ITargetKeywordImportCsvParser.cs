namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

/// <summary>
/// Reads target keyword rows from a CSV stream.
/// </summary>
internal interface ITargetKeywordImportCsvParser
{
    /// <summary>
    /// Asynchronously parses target keyword rows.
    /// </summary>
    Task<TargetKeywordImportParseResult> ParseAsync(
        Stream stream,
        CancellationToken cancellationToken = default);
}

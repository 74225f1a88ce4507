/*
 * Controls a target keyword import: ImportAsync starts it, GetStatus reads its state synchronously
 * and CancelAsync asks it to stop. Status and cancel take no identifier, so they act on the import
 * the implementation is tracking.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

public interface ITargetKeywordImportService
{
    /// <summary>
    /// Starts an import of the given target keyword file.
    /// </summary>
    /// <param name="input">Contains the file to import.</param>
    Task<StartTargetKeywordImportResponse> ImportAsync(
        TargetKeywordImportFileInput input);

    /// <summary>
    /// Returns the current import status.
    /// </summary>
    GetTargetKeywordImportStatusResponse GetStatus();

    /// <summary>
    /// Requests cancellation of the import.
    /// </summary>
    Task<CancelTargetKeywordImportResponse> CancelAsync();
}

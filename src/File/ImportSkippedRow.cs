/*
 * Url and Reason start as empty strings rather than null, and RowNumber starts at zero until it is
 * set.
 */
namespace Dorvatix.CMS.AiAssistant.File
{
    /// <summary>
    /// Represents an import row that was skipped because of invalid or missing data.
    /// </summary>
    public class ImportSkippedRow
    {
        public int RowNumber { get; set; }

        public string Url { get; set; } = string.Empty;

        public string Reason { get; set; } = string.Empty;
    }
}

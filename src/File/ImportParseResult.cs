/*
 * IsValid depends on ErrorMessage alone, so a result that has skipped rows but no file-level error
 * still counts as valid.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.File
{
    /// <summary>
    /// Result of parsing an import file. Contains valid rows, skipped rows, and an optional
    /// error message for the file as a whole.
    /// </summary>
    internal class ImportParseResult<T>
    {
        /// <summary>
        /// Both lists start empty, so callers can add rows without null checks.
        /// </summary>
        public List<T> Rows { get; set; } = new();

        public List<ImportSkippedRow> SkippedRows { get; set; } = new();

        public string ErrorMessage { get; set; }

        public bool IsValid => string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Number of rows skipped due to validation issues.
        /// </summary>
        public int InvalidRowsSkipped { get; set; }
    }
}

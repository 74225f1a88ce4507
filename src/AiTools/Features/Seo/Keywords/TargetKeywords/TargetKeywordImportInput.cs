/*
 * Form input for starting an import, and the service input that adds the uploaded file's stream
 * and name.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.TargetKeywords;

public class StartTargetKeywordImportInput
{
    public bool RemoveExistingKeywordsForPagesInFile { get; set; }
}

public class TargetKeywordImportFileInput : StartTargetKeywordImportInput
{
    /// <summary>
    /// Keeps the stream out of JSON serialization.
    /// </summary>
    [JsonIgnore]
    public Stream? FileStream { get; set; }

    [Required]
    public string FileName { [return: NotNull] get; set; }
}

/*
 * Query options for listing content issues in one language, added on top of the shared list
 * options.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Requests;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public class ListContentIssuesInput : ListInput
{
    /// <summary>
    /// Validation requires it, and NotNull on the getter lets nullable analysis treat reads as
    /// non-null.
    /// </summary>
    [Required]
    public string Language { [return: NotNull] get; set; }

    public Guid? SiteDefinitionId { get; set; }

    public SiteProfileCategory Category { get; set; }

    public bool IncludeResolved { get; set; }

    public bool IncludeExisting { get; set; }
}

/*
 * Defines the request and response shapes the FAQ panel exchanges with the controller. Every
 * operation input inherits the context, language and text fields from FaqGadgetOperationInput, and
 * the generation inputs also carry the editor's current FAQs. FaqGadgetData returns the resolved
 * source, the target and the rows, with per-row edit flags. The Required attributes apply only
 * where they are placed, so most fields may arrive empty or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

// Request bodies: members not marked [Required] are optional (as in the other input models).
#nullable disable

namespace Dorvatix.CMS.AiAssistant.Faqs;

public class FaqGadgetLoadInput
{
    [Required]
    public string ContextContentId { get; set; } = string.Empty;

    [Required]
    public string TargetPropertyPath { get; set; } = string.Empty;
    /// <summary>
    /// Not required, so Language may be null.
    /// </summary>
    public string Language { get; set; }
}

public class FaqGadgetResolvedContext
{
    public FaqGadgetSource Source { get; set; }
    public FaqGadgetTarget Target { get; set; } = new();
}

public class FaqGadgetOperationInput
{
    public string ContextContentId { get; set; }
    public string TargetPropertyPath { get; set; }
    public string Language { get; set; }
    /// <summary>
    /// Defaults to an empty context and true for IsHtml whenever the JSON body leaves these fields
    /// out.
    /// </summary>
    public FaqGadgetResolvedContext ResolvedContext { get; set; } = new();
    public string Text { get; set; }
    public bool IsHtml { get; set; } = true;
    public string SourcePropertyLanguage { get; set; }
}

public class FaqGadgetGenerationInput : FaqGadgetOperationInput
{
    public List<Faq> CurrentFaqs { get; set; } = [];
}

public class FaqGadgetGenerateInput : FaqGadgetGenerationInput
{
    public bool AppendOnly { get; set; }
}

public class FaqGadgetTranslateInput : FaqGadgetOperationInput
{
    [Required]
    public string SourceLanguage { get; set; } = string.Empty;
    public List<Faq> SourceFaqs { get; set; } = [];
}

public class FaqGadgetRegenerateInput : FaqGadgetGenerationInput
{
    /// <summary>
    /// The type is a nullable Guid, so a missing FaqId fails Required validation instead of
    /// silently becoming Guid.Empty.
    /// </summary>
    [Required]
    public Guid? FaqId { get; set; }
    public FaqGenerationPromptType FaqGenerationPromptType { get; set; } = FaqGenerationPromptType.GenerateWithExistingRephrased;
}

public class FaqGadgetSaveDraftInput : FaqGadgetOperationInput
{
    [Required]
    public List<Faq> Faqs { get; set; } = [];
    /// <summary>
    /// Not marked Required. A null baseline reaching FaqGadgetDraftSaver.Save is refused as
    /// ListChangedSinceLoad.
    /// </summary>
    public List<Faq> BaselineFaqs { get; set; }
}

public class FaqGadgetData
{
    public string ContentLink { get; set; } = string.Empty;
    public FaqGadgetSource Source { get; set; }
    public FaqGadgetTarget Target { get; set; } = new();
    public List<FaqGadgetItem> Faqs { get; set; } = [];
    public bool IsWritable { get; set; } = true;
    /// <summary>
    /// Generation needs both write access and a resolved source. For example, IsWritable true with
    /// Source null gives false.
    /// </summary>
    public bool CanGenerate => IsWritable && Source is not null;
}

public class FaqGadgetItem : Faq
{
    public string SourceType { get; set; }
    public string VersionStatus { get; set; }
    /// <summary>
    /// Rows are editable unless the reader marks them locked, and the draft saver refuses changes
    /// to locked rows.
    /// </summary>
    public bool CanEdit { get; set; } = true;
}

public class FaqGadgetTarget
{
    public string ContentLink { get; set; } = string.Empty;
    public string TargetPropertyName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string PropertyType { get; set; } = string.Empty;
    public List<int> SupportedContentTypeIds { get; set; } = [];
    public List<string> SupportedTypeIdentifiers { get; set; } = [];
    public bool IsContentArea { get; set; }
    public int? ContentTypeId { get; set; }
    public string TypeIdentifier { get; set; }
    public string ContentTypeName { get; set; }
    public string Language { get; set; }
}

public class FaqGadgetSource
{
    public string ContentLink { get; set; } = string.Empty;
    public string SourcePropertyName { get; set; }
    public PropertyCombinationType PropertyCombinationType { get; set; }
}

public class FaqGadgetResponse : ResultDataResponse<FaqGadgetData>;

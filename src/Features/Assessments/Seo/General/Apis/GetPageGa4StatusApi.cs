/*
 * Defines the request and response for asking whether Google Analytics is configured for a page.
 * The input is checked by GetPageGa4Input.ValidatePageFields on top of its Required attributes.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class GetPageGa4StatusInput : IValidatableObject
{
    [Required]
    public string ContentId { get; set; } = null!;

    [Required]
    public string Language { get; set; } = null!;

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return GetPageGa4Input.ValidatePageFields(ContentId, Language);
    }
}

public class PageGa4StatusModel
{
    public bool IsConfigured { get; set; }
}

public class GetPageGa4StatusResponse : ResultDataResponse<PageGa4StatusModel>;

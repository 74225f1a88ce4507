/*
 * Defines the request, model and response for getting a page's Google Analytics page title. The
 * input is checked by GetPageGa4Input.ValidatePageFields on top of its Required attributes.
 * PageTitle defaults to empty.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

public class GetPageGa4PageTitleInput : IValidatableObject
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

public class PageGa4PageTitleModel
{
    public string PageTitle { get; set; } = string.Empty;
}

public class GetPageGa4PageTitleResponse : ResultDataResponse<PageGa4PageTitleModel>;

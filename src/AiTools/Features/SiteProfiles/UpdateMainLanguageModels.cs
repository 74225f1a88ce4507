/*
 * Defines the body and single-profile response for setting a site's main language in one category;
 * site id, language and category are all required, and NotNull lets callers use their values after
 * validation.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles
{
    public class UpdateMainLanguageInput
    {
        [Required]
        [NotNull]
        public Guid? SiteDefinitionId { get; set; }

        [Required]
        [NotNull]
        public string? MainLanguage { get; set; }

        [Required]
        [NotNull]
        public SiteProfileCategory? Category { get; set; }
    }

    public class UpdateMainLanguageResponse : ResultDataResponse<SiteProfileModel>;
}

/*
 * Defines the query input and single-profile response for reading a site's main language in one
 * category; site id and category are both required, and NotNull lets callers use .Value after
 * validation.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteProfiles
{
    public class GetMainLanguageInput
    {
        [Required]
        [NotNull]
        public Guid? SiteDefinitionId { get; set; }

        [Required]
        [NotNull]
        public SiteProfileCategory? Category { get; set; }
    }

    public class GetMainLanguageResponse : ResultDataResponse<SiteProfileModel>;
}

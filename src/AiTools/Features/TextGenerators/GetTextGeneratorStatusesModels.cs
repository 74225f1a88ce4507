/*
 * Defines the query input and response for reading text-generation statuses, returned as status
 * models keyed by string.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.TextGenerators
{
    public class GetTextGeneratorStatusesInput
    {
        public Guid? SiteDefinitionId { get; set; }

        /// <summary>
        /// Nullable so a missing value fails Required instead of binding to the enum default;
        /// NotNull lets the service read Category.Value.
        /// </summary>
        [Required]
        [NotNull]
        public SiteProfileCategory? Category { get; set; }
    }

    public class GetTextGeneratorStatusesResponse : ResultDataResponse<Dictionary<string, TextGeneratorStatusModel>>;
}

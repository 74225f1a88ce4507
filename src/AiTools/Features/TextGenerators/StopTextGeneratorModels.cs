/*
 * Defines the request body and response for stopping text generation for one category across the
 * matching site profiles.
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
    public class StopTextGeneratorInput
    {
        public Guid? SiteDefinitionId { get; set; }
        /// <summary>
        /// A blank language targets every enabled language the user may edit; a language outside
        /// that set targets none.
        /// </summary>
        public string? Language { get; set; }

        [Required]
        [NotNull]
        public SiteProfileCategory? Category { get; set; }
    }

    public class StopTextGeneratorResponse : ResultDataResponse<Dictionary<string, TextGeneratorStatusModel>>;
}

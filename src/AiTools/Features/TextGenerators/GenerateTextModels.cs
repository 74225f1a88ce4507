/*
 * Defines the request body and response for starting text generation for one category, optionally
 * narrowed to a site and language.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.TextGenerators
{
    public class GenerateTextInput
    {
        /// <summary>
        /// Excluded from JSON, so a request body cannot set it.
        /// </summary>
        [JsonIgnore]
        internal bool IsInteractive { get; set; }

        public Guid? SiteDefinitionId { get; set; }
        public string? Language { get; set; }

        [Required]
        [NotNull]
        public SiteProfileCategory? Category { get; set; }

        public bool ShouldPublish { get; set; }
        /// <summary>
        /// The service passes the negation of this flag both when loading content issues and when
        /// queueing each site profile; ShouldPublish goes to the queueing and to the generator
        /// start.
        /// </summary>
        public bool ShouldRegenerate { get; set; }
    }

    public class GenerateTextResponse : ResultDataResponse<Dictionary<string, TextGeneratorStatusModel>>;
}

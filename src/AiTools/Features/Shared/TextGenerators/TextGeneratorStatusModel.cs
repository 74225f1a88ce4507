/*
 * Reports progress of a batch text-generation run: counts by outcome, a status code, the item in
 * progress, collected errors and start time.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators
{
    public record TextGeneratorStatusModel
    {
        public int TotalItems { get; set; }

        public int TotalUnprocessed { get; set; }

        public int TotalFailed { get; set; }

        public int TotalSucceeded { get; set; }

        public int Status { get; set; }

        public ProcessingContentModel ProcessingContent { get; set; }

        /// <summary>
        /// Starts as an empty list, so errors can be appended without a null check.
        /// </summary>
        public List<string> ErrorMessages { get; set; } = new List<string>();

        public DateTimeOffset? Started { get; set; }
    }
}

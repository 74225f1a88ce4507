/*
 * Identifies the content item a batch run is working on, with its name, URL and retry count.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators
{
    public record ProcessingContentModel
    {
        public Guid ContentIssueId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Url { get; set; } = string.Empty;

        public int Retried { get; set; }
    }
}

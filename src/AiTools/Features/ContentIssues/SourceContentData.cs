/*
 * Pairs a content issue ID with the name and URLs of its source content. Only EditorialUrl may be
 * null, and the other strings start empty.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues {
    internal class SourceContentData {
        public Guid ContentIssueId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public string PublicUrl { get; set; } = string.Empty;
        public string? EditorialUrl { get; set; }
    }
}

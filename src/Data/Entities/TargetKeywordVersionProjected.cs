/*
 * Mutable record holding one keyword with its sort position, a byte priority, and an optional
 * score and version id; as a record, it compares by value.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities
{
    public record TargetKeywordVersionProjected
    {
        public Guid Id { get; set; }
        public Guid? TargetKeywordVersionId { get; set; }

        public int? Score { get; set; }

        public int SortOrder { get; set; }

        public string Keyword { get; set; } = string.Empty;

        public byte Priority { get; set; }
    }
}

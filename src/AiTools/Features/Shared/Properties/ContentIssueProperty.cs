/*
 * Describes one content-issue rule for a content type: which source properties feed which target
 * property, for which language, issue type and scan type. Equality and hashing use only the type
 * GUID, target name, issue type, combination type and language. So two rules that differ only in
 * source names, type ID, media flag, scan type or FAQ converters count as the same key in sets and
 * dictionaries.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Faqs;
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties
{
    public class ContentIssueProperty
    {
        public ContentIssueProperty(int contentTypeId, Guid contentTypeGuid)
        {
            ContentTypeId = contentTypeId;
            ContentTypeGuid = contentTypeGuid;

            // The collections start empty rather than null, so callers can enumerate them without
            // checks.
            SourcePropertyNames = Array.Empty<string>();
            FaqModelConverters = Array.Empty<IFaqModelConverter>();
        }

        public int ContentTypeId { get; }

        public Guid ContentTypeGuid { get; }

        public IEnumerable<string> SourcePropertyNames { get; set; }

        public string TargetPropertyName { get; set; }

        public string Language { get; set; }

        public bool IsMediaData { get; set; }

        public ContentIssueType ContentIssueType { get; set; }

        public PropertyCombinationType SourcePropertyCombinationType { get; set; }

        public ContentIssueScanType ContentIssueScanType { get; set; }

        public IReadOnlyList<IFaqModelConverter> FaqModelConverters { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is not ContentIssueProperty p)
                return false;

            return
                ContentTypeGuid == p.ContentTypeGuid &&
                TargetPropertyName == p.TargetPropertyName &&
                ContentIssueType == p.ContentIssueType &&
                SourcePropertyCombinationType == p.SourcePropertyCombinationType &&
                Language == p.Language;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                var hash = 17 * 23 + ContentTypeGuid.GetHashCode();
                // A null TargetPropertyName makes the sum null, so hash becomes 0 and the GUID's
                // part is dropped. A null Language does the same on the next line.
                hash = (hash * 37 + TargetPropertyName?.GetHashCode()) ?? 0;
                hash = (hash * 41 + Language?.GetHashCode()) ?? 0;
                hash = hash * 43 + ContentIssueType.GetHashCode();
                hash = hash * 47 + SourcePropertyCombinationType.GetHashCode();
                return hash;
            }
        }
    }
}

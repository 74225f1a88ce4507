/*
 * Picks the registered analyzer whose ContentIssueType matches the requested one.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers
{
    internal class PropertyIssueAnalyzerResolver : IPropertyIssueAnalyzerResolver
    {
        private readonly IEnumerable<IPropertyIssueAnalyzer> _analyzers;

        public PropertyIssueAnalyzerResolver(IEnumerable<IPropertyIssueAnalyzer> analyzers)
        {
            _analyzers = analyzers;
        }

        /// <summary>
        /// Returns the first match in registration order, so a later analyzer with the same type is
        /// never chosen. With no match, FirstOrDefault returns null.
        /// </summary>
        public IPropertyIssueAnalyzer GetByContentIssueType(ContentIssueType contentIssueType)
        {
            return _analyzers.FirstOrDefault(x => x.ContentIssueType == contentIssueType);
        }
    }
}

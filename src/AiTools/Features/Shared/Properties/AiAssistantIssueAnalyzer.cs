/*
 * Flags content that needs generated text: the target property is empty while some source property
 * holds non-blank text.
 */
using EPiServer.Core;
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties
{
    internal class AiAssistantIssueAnalyzer : IAiAssistantIssueAnalyzer
    {
        public bool GetAiAssistantIssues(IEnumerable<PropertyDataPair.SourceProperty> sourceData, PropertyData targetPropertyData)
        {
            // A null target property counts as empty, so the source check still runs.
            if (targetPropertyData?.Value != null)
                return false;

            return sourceData.Any(x => HasValue(x.SourceValue));
        }

        /// <summary>
        /// Only XhtmlString and string can count as a value; any other type, null included, is
        /// treated as empty.
        /// </summary>
        private static bool HasValue(object sourceData) =>
            sourceData switch
            {
                XhtmlString xhtmlString => !xhtmlString.IsEmpty,
                string str => !string.IsNullOrWhiteSpace(str),
                _ => false
            };
    }
}

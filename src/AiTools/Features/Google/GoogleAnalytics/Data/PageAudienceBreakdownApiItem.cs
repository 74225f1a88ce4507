/*
 * Holds one breakdown row: its dimension values, the current active users and a nullable previous
 * count.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record PageAudienceBreakdownApiItem
    {
        public IEnumerable<string> DimensionValues { get; set; } = [];

        public long CurrentActiveUsers { get; set; }

        public long? PreviousActiveUsers { get; set; }
    }
}

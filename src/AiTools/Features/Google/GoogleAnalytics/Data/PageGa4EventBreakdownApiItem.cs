/*
 * One breakdown row, giving an event's value, an optional second value, and its count beside an
 * optional previous-period count.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record PageGa4EventBreakdownApiItem
    {
        public string EventName { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public string? SecondaryValue { get; set; }

        public long Count { get; set; }

        public long? PreviousCount { get; set; }
    }
}

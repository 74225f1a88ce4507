/*
 * Shared base of the per-browser and per-device metric rows: the common traffic metric set, so
 * both row types can be filled from a report row and mapped by the traffic overview mapper.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public abstract record TechnologyMetricsApiItem : TrafficOverviewMetricsApiModel;

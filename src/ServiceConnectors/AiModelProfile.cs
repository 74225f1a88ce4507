/*
 * The active model profile a connector works with: provider, model, the hosted configuration id and
 * the output-token ceiling. Positional, so a profile read from the service's wire shape
 * (ChatApiModels.AiModelProfile) is copied into a fresh value.
 */
namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public sealed record AiModelProfile(string Provider, string Model, string ConfigurationId, int? MaxOutputTokens);

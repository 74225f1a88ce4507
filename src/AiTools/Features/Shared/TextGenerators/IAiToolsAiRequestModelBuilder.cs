using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

/// <summary>
/// Builds AI request models for the AI Tools surface using shared property AI context.
/// </summary>
internal interface IAiToolsAiRequestModelBuilder
{

    /// <summary>
    /// Builds an AI request model for one external prompt instruction, using shared property AI context.
    /// </summary>
    Task<Prompts.AiRequestModel> BuildAiRequestModelAsync(AiInstructionType instructionType, IContent ownerContent, ContentIssue contentIssue, CultureInfo targetCulture, string sourceTextFromMainLanguage, AdditionalParameters additionalParameters, bool isInteractive = false);
}

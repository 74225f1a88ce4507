/*
 * Contract for building an AI suggestion request from an instruction type, owner content, content
 * issue and target culture; sourceTextFromMainLanguage serves translation requests.
 */
using System.Globalization;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

internal interface ISuggestTextRequestBuilder
{
    Task<AiToolsSuggestTextRequest> BuildAsync(
        AiInstructionType instructionType,
        IContent ownerContent,
        ContentIssue contentIssue,
        CultureInfo targetCulture,
        string sourceTextFromMainLanguage);
}

/*
 * Lists stored AI keyword suggestions for a page, and generates new ones for a content link,
 * language and keyword placement. GenerateAsync checks the link, makes sure an audit page exists,
 * and loads the preview HTML. It picks the text for the placement, sends it to the text suggestion
 * service and parses the JSON reply into SuggestKeywordsResult. It then replaces the stored
 * keywords for that audit page and placement. Both public methods return rows through
 * GetManyAsync. Failures come back as IsSuccess false with a message rather than an exception;
 * only an unknown placement throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextHelpers;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Pages;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using EPiServer.Core;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Apis.GeneratedKeywords;

internal class GeneratedKeywordService : KeywordServiceBase, IGeneratedKeywordService
{
    private readonly IGeneratedKeywordRepository _generatedKeywordRepository;
    private readonly PageHtmlRetriever _pageHtmlRetriever;
    private readonly TextSuggestionService _textSuggestionService;
    private readonly OptimizelyUrlHelper _urlHelper;
    private readonly ILocalizationService _localizationService;

    public GeneratedKeywordService(IGeneratedKeywordRepository generatedKeywordRepository, IAuditPageRepository auditPageRepository, PageHtmlRetriever pageHtmlRetriever, TextSuggestionService textSuggestionService, OptimizelyUrlHelper urlHelper, ILocalizationService localizationService) : base(auditPageRepository)
    {
        _generatedKeywordRepository = generatedKeywordRepository;
        _pageHtmlRetriever = pageHtmlRetriever;
        _textSuggestionService = textSuggestionService;
        _urlHelper = urlHelper;
        _localizationService = localizationService;
    }

    /// <summary>
    /// Only reads what is already stored and never calls the AI service; the null role filter
    /// returns generated and related keywords together.
    /// </summary>
    public async Task<ListGeneratedKeywordsResponse> ListAsync(ListGeneratedKeywordsInput input, CancellationToken cancellationToken = default)
    {
        ContentReference contentReference = new(input.ContentLink);

        var keywords = await GetManyAsync(contentReference, input.Language, input.KeywordPlacement, null, cancellationToken);

        return new ListGeneratedKeywordsResponse
        {
            Data = keywords
        };
    }

    public async Task<GenerateKeywordsResponse> GenerateAsync(HttpRequest httpRequest, GenerateKeywordsInput input, CancellationToken cancellationToken = default)
    {
        if (!ContentReference.TryParse(input.ContentLink, out var contentReference))
        {
            return new GenerateKeywordsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.General.InvalidContentLink)
            };
        }

        // Runs before any content check, so the audit page exists even when generation later
        // fails; its Id keys the stored keywords and its PageId and Language go into the AI
        // request.
        var auditPage = await GetOrCreateAuditPageAsync(contentReference, input.Language, cancellationToken);

        var previewUrl = _urlHelper.GetPreviewUrl(contentReference, input.Language);

        // Only the HTML half of the returned tuple is used; blank HTML ends the call before any
        // parsing.
        var (_, pageHtml) = await _pageHtmlRetriever.GetPagePreviewHtmlAsync(previewUrl, httpRequest);
        if (string.IsNullOrWhiteSpace(pageHtml))
        {
            return new GenerateKeywordsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.General.EmptyContent)
            };
        }

        // The public URL is passed as empty because only the preview HTML is assessed here; Title,
        // MetaDescription and the heading lists used below are read from this context.
        var context = new KeywordPageAssessmentContext(contentReference, input.Language, previewUrl, string.Empty, pageHtml);

        // An unhandled placement value throws here instead of returning a failure response.
        var text = input.KeywordPlacement switch
        {
            KeywordPlacement.Content => HtmlDocumentHelpers.ExtractContentText(pageHtml),
            KeywordPlacement.Headings => GetHeadings(context),
            KeywordPlacement.Title => context.Title,
            KeywordPlacement.MetaDescription => context.MetaDescription,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Covers placements whose source is missing, for example a page with no H1 to H5 headings,
        // where GetHeadings returns an empty string.
        if (string.IsNullOrWhiteSpace(text))
        {
            return new GenerateKeywordsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.General.EmptyContent)
            };
        }

        // The placement is also passed in AdditionalData, so the prompt can be shaped per
        // placement while the same Instruction is used.
        var assistantRequest = new SuggestTextRequest
        {
            ContentId = auditPage.PageId.ToString(),
            Language = auditPage.Language,
            InstructionType = AiInstructionTypes.SuggestionFromSources,
            Instruction = "Keyword",
            Text = text,
            AdditionalData = new()
            {
                [Prompts.KeywordsPrompt.KeywordPlacementKey] = input.KeywordPlacement
            }
        };

        // Provide title as additional context when generating keywords for meta description
        if (input.KeywordPlacement == KeywordPlacement.MetaDescription && !string.IsNullOrWhiteSpace(context.Title))
        {

            assistantRequest.AdditionalData[AiRequestModelBuilder.AdditionalPromptSectionsKey] = new[]
            {
                new PromptSection
                {
                    SectionName = "Title",
                    Order = 202,
                    SectionContent = context.Title ?? string.Empty,
                }
            };

            // Gives the main text section a different name, so the meta description text is
            // labelled as such next to the added Title section.
            assistantRequest.AdditionalData[AiRequestModelBuilder.AlternateMainContentSectionNameKey] = "Meta Description";
        }

        // On failure the service's own ErrorMessage is returned as is, without localization.
        var assistantResponse = await _textSuggestionService.SuggestTextAsync(assistantRequest, cancellationToken);
        if (!assistantResponse.IsSuccess)
        {
            return new GenerateKeywordsResponse
            {
                IsSuccess = false,
                Message = assistantResponse.ErrorMessage
            };
        }

        SuggestKeywordsResult? suggestedKeywords;

        try
        {
            // Any parse exception is reported as the same FailToSuggest message; a reply that
            // parses to null is caught separately just below.
            suggestedKeywords = UnifiedJsonSerializer.Deserialize<SuggestKeywordsResult>(assistantResponse.Text);
        }
        catch
        {
            return new GenerateKeywordsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.AuditPageGeneratedKeyword.FailToSuggest)
            };
        }

        if (suggestedKeywords == null)
        {
            return new GenerateKeywordsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.AuditPageGeneratedKeyword.FailToSuggest)
            };
        }

        try
        {
            // The counter is captured by the lambda, and Select is lazy, so numbers are assigned
            // only when ToList enumerates at the insert: three suggestions get SortOrder 0, 1, 2
            // in reply order.
            var generatedKeywordSortOrder = 0;

            // ActualCount counts matches, ignoring case, in the same text that was sent to the AI,
            // so it reflects the chosen placement and not the whole page.
            var generatedKeywords = suggestedKeywords.SuggestedKeywords.Select(x => new GeneratedKeyword
            {
                AuditPageId = auditPage.Id,
                Keyword = x.Keyword,
                TargetCount = x.TargetCount,
                ActualCount = text.CountTextOccurrences(x.Keyword, StringComparison.OrdinalIgnoreCase),
                KeywordPlacement = (int) input.KeywordPlacement,
                KeywordRole = (int) KeywordRole.Suggested,
                SortOrder = generatedKeywordSortOrder++
            });

            var relatedKeywordSortOrder = 0;

            // Related keywords have no target, so TargetCount is 0, and they number their
            // SortOrder from 0 separately; KeywordRole tells the two lists apart.
            var relatedKeywords = suggestedKeywords.RelatedKeywords.Select(x => new GeneratedKeyword
            {
                AuditPageId = auditPage.Id,
                Keyword = x,
                TargetCount = 0,
                ActualCount = text.CountTextOccurrences(x, StringComparison.OrdinalIgnoreCase),
                KeywordPlacement = (int) input.KeywordPlacement,
                KeywordRole = (int) KeywordRole.Related,
                SortOrder = relatedKeywordSortOrder++
            });

            // Delete then insert replaces the earlier set for this audit page and placement only;
            // keywords stored for other placements stay. Because both projections are lazy, any
            // error while building them also surfaces inside this try.
            await _generatedKeywordRepository.DeleteManyAsync(auditPage.Id, input.KeywordPlacement, null, cancellationToken);
            await _generatedKeywordRepository.BulkInsertAsync(generatedKeywords.Concat(relatedKeywords).ToList(), cancellationToken: cancellationToken);
        }
        catch
        {
            return new GenerateKeywordsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.AuditPageTargetKeyword.FailToCreate)
            };
        }

        // Reloads from the repository instead of returning the built entities, so the result has
        // the same shape and ordering as ListAsync.
        return new GenerateKeywordsResponse
        {
            Data = await GetManyAsync(contentReference, input.Language, input.KeywordPlacement, null, cancellationToken)
        };
    }

    /// <summary>
    /// Rows are matched by content ID, provider name and language, then ordered by placement, role
    /// and SortOrder, so generated keywords come before related ones within each placement.
    /// </summary>
    private async Task<List<GeneratedKeywordModel>> GetManyAsync(ContentReference contentReference, string language, KeywordPlacement? keywordPlacement = null, KeywordRole? keywordRole = null, CancellationToken cancellationToken = default)
    {
        return (await _generatedKeywordRepository.GetManyAsync(contentReference.ID, language, contentReference.ProviderName, keywordPlacement, keywordRole, cancellationToken))
            .Select(GeneratedKeywordModel.CreateFromEntity)
            .OrderBy(x => x.KeywordPlacement)
            .ThenBy(x => x.KeywordRole)
            .ThenBy(x => x.SortOrder)
            .ToList();
    }

    /// <summary>
    /// Joins H1 to H5 in level order, one heading per line; a null list for a level is skipped.
    /// </summary>
    private string GetHeadings(IPageAssessmentContext context)
    {
        var sb = new StringBuilder();

        AppendHeadings(context.H1);
        AppendHeadings(context.H2);
        AppendHeadings(context.H3);
        AppendHeadings(context.H4);
        AppendHeadings(context.H5);

        return sb.ToString();

        void AppendHeadings(IEnumerable<string>? headings)
        {
            if (headings is not null)
            {
                foreach (var heading in headings)
                {
                    sb.AppendLine(heading);
                }
            }
        }
    }
}

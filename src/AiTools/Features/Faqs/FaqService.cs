/*
 * Keeps an editable list of FAQ rows on an FAQ-type content issue. Each public operation checks
 * licensing, then loads the issue and merges its saved SuggestedText rows with the FAQs read from
 * current CMS content. It then changes that list, writes it back as JSON and returns view models
 * built by the converters the loader reports. Rows carry a status (New, Existing,
 * ExistingModified), a lock flag and a deletion flag, and these decide which rows AI output may
 * overwrite or drop. Whole-list regeneration and translation pass the generator output through
 * MergeFaqs or MergeTranslatedFaqs before saving. Failures inside an operation become unsuccessful
 * responses with a localized message, while licensing failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Faqs;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

#pragma warning disable EPS002 // Preview API enabled project wide

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

/// <summary>
/// Manages FAQ suggestions stored on FAQ content issues.
/// All update operations work with FAQs from the actual CMS content (shared loader), while SuggestedText stores the rows with user edits.
/// </summary>
internal class FaqService : IFaqService
{
    private readonly IContentIssueRepository _contentIssueRepository;
    private readonly TextGenerator _textGenerator;
    private readonly IAiServiceConnectorResolver _serviceConnectorResolver;
    private readonly LicenseValidator _licenseValidator;
    private readonly ILocalizationService _localizationService;
    private readonly IContentIssueContentLoader _contentIssueContentLoader;
    private readonly IContentTypeRepository _contentTypeRepository;
    /// <summary>
    /// Cached logger, created on first access through the Logger property rather than in the
    /// constructor.
    /// </summary>
    private ILogger _logger;

    private ILogger Logger =>
        _logger ??= LogManager.GetLogger(typeof(FaqService));

    public FaqService(
        IContentIssueRepository contentIssueRepository,
        TextGenerator textGenerator,
        IAiServiceConnectorResolver serviceConnectorResolver,
        LicenseValidator licenseValidator,
        ILocalizationService localizationService,
        IContentIssueContentLoader contentIssueContentLoader,
        IContentTypeRepository contentTypeRepository)
    {
        _contentIssueRepository = contentIssueRepository;
        _textGenerator = textGenerator;
        _serviceConnectorResolver = serviceConnectorResolver;
        _licenseValidator = licenseValidator;
        _localizationService = localizationService;
        _contentIssueContentLoader = contentIssueContentLoader;
        _contentTypeRepository = contentTypeRepository;
    }

    #region Public API
    /// <summary>
    /// Appends a new row with status New to the synced list, saves it and returns the whole list as
    /// view models. The save happens before the converter check, so with no converter the row is
    /// still stored while the response reports failure.
    /// </summary>
    public async Task<CreateFaqResponse> CreateAsync(CreateFaqInput input, CancellationToken cancellationToken)
    {
        // Licensing runs outside the try block in every public method, so its exceptions reach the
        // caller instead of becoming a failure response.
        await ValidateLicenseAsync();

        try
        {
            // A missing issue throws EntityNotFoundException here, and a null ContentIssueId makes
            // Value throw; both land in the catch below and become FailToCreate.
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return new CreateFaqResponse
                    { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.WrongContentIssueType) };
            }

            var savedFaqs = FaqModelHelpers.DeserializeFaqList(contentIssue.SuggestedText);
            // The loader returns the FAQs now in CMS content and, through the out parameter, the
            // converters for rendering them; both are reused for the merge and for the view
            // models.
            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);
            // The new row is appended after the synced list, so edits already stored in
            // SuggestedText are kept alongside it.
            var faqList = FaqModelHelpers.SyncCurrentFaqsFromCms(savedFaqs, currentCmsFaqs);
            var newFaq = CreateFaqModel(input);

            faqList.Add(newFaq);
            await UpdateContentIssueAsync(input.ContentIssueId.Value, faqList, cancellationToken);

            if (faqModelConverters.Count == 0)
            {
                return new CreateFaqResponse
                    { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter) };
            }

            var faqs = FaqModelHelpers.ConvertToViewModels(faqModelConverters, faqList, currentCmsFaqs);

            return new CreateFaqResponse
            {
                IsSuccess = true,
                Data = faqs,
                Message = null
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new CreateFaqResponse
                { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToCreate) };
        }
    }

    /// <summary>
    /// Overwrites question and answer of one row and refuses locked rows. If the id is not in the
    /// synced list but exists in CMS, a row is seeded from the CMS FAQ and appended, so editing an
    /// untouched CMS FAQ works like editing a saved one.
    /// </summary>
    public async Task<UpdateFaqResponse> UpdateAsync(UpdateFaqInput input, CancellationToken cancellationToken)
    {
        await ValidateLicenseAsync();

        try
        {
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return new UpdateFaqResponse
                    { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.WrongContentIssueType) };
            }

            // Unlike CreateAsync, the converter check comes before any write, so a missing
            // converter leaves SuggestedText untouched.
            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);

            if (faqModelConverters.Count == 0)
            {
                return new UpdateFaqResponse
                    { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter) };
            }

            var savedFaqs = FaqModelHelpers.DeserializeFaqList(contentIssue.SuggestedText);
            var faqList = FaqModelHelpers.SyncCurrentFaqsFromCms(savedFaqs, currentCmsFaqs);
            var faq = faqList.FirstOrDefault(x => x.Id == input.Id);

            // The lock check runs before the CMS fallback, so only rows already in the synced list
            // can block an edit.
            if (faq != null && faq.Locked)
            {
                return new UpdateFaqResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.Faq.FaqIsLocked)
                };
            }

            var currentFaq = currentCmsFaqs.FirstOrDefault(x => x.Id == input.Id);

            // Three cases: row found (edit it), row missing but in CMS (seed it, then edit), row
            // in neither (NotFound with the id formatted into the message).
            if (faq == null)
            {
                if (currentFaq == null)
                {
                    return new UpdateFaqResponse
                        { IsSuccess = false, Message = string.Format(_localizationService.Translate(() => LocalizationResources.Faq.NotFound), input.Id) };
                }

                faq = new FaqModel
                {
                    Id = currentFaq.Id,
                    Question = currentFaq.Question,
                    Answer = currentFaq.Answer
                };
                faqList.Add(faq);
            }

            // Whether a CMS counterpart exists decides the status: an id found in CMS becomes
            // ExistingModified, otherwise the row is New.
            UpdateFaqModel(faq, input, currentFaq != null);

            await UpdateContentIssueAsync(input.ContentIssueId.Value, faqList, cancellationToken);

            // The converter is chosen per row from both the saved row and its CMS counterpart.
            var converter = FaqModelHelpers.ResolveConverter(faqModelConverters, faq, currentFaq);
            var faqViewModel = FaqModelHelpers.ConvertToViewModel(converter, faq, currentFaq);

            return new UpdateFaqResponse
            {
                IsSuccess = true,
                Data = faqViewModel,
                Message = null
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new UpdateFaqResponse
                { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToUpdate) };
        }
    }

    /// <summary>
    /// Sets the Locked flag of one synced row to the requested value and saves. Locked rows are
    /// then refused by UpdateAsync and SuggestFaqAsync and kept unchanged by both merge helpers.
    /// </summary>
    public async Task<LockFaqResponse> LockAsync(LockFaqInput input, CancellationToken cancellationToken)
    {
        // Validate license before trying to lock
        await ValidateLicenseAsync();

        try
        {
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return new LockFaqResponse
                    { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.WrongContentIssueType) };
            }

            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);

            if (faqModelConverters.Count == 0)
            {
                return new LockFaqResponse
                    { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter) };
            }

            var savedFaqs = FaqModelHelpers.DeserializeFaqList(contentIssue.SuggestedText);
            savedFaqs = FaqModelHelpers.SyncCurrentFaqsFromCms(savedFaqs, currentCmsFaqs);

            // Only rows present after the sync can be locked; unlike UpdateAsync, nothing is
            // seeded from CMS here.
            var faq = savedFaqs.FirstOrDefault(x => x.Id == input.Id);

            if (faq == null)
            {
                return new LockFaqResponse
                    { IsSuccess = false, Message = string.Format(_localizationService.Translate(() => LocalizationResources.Faq.NotFound), input.Id) };
            }

            var currentFaq = currentCmsFaqs.FirstOrDefault(x => x.Id == faq.Id);

            // The flag is assigned rather than toggled, so repeating a call with the same value
            // changes nothing.
            faq.Locked = input.Locked;

            await UpdateContentIssueAsync(input.ContentIssueId.Value, savedFaqs, cancellationToken);

            var converter = FaqModelHelpers.ResolveConverter(faqModelConverters, faq, currentFaq);
            var faqViewModel = FaqModelHelpers.ConvertToViewModel(converter, faq, currentFaq);

            return new LockFaqResponse
            {
                IsSuccess = true,
                Data = faqViewModel,
                Message = null
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new LockFaqResponse
                { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToUpdate) };
        }
    }

    /// <summary>
    /// Rebuilds the list in the order of OrderedIds, then puts every row not named there in front,
    /// in its existing order. Example: synced [A, B, C, D] with OrderedIds [C, A, X] gives [C, A]
    /// from the loop, since X matches nothing, and then [B, D, C, A] after the insert.
    /// </summary>
    public async Task<ReorderFaqResponse> ReorderAsync(ReorderFaqInput input, CancellationToken cancellationToken)
    {
        // Validate license before trying to reorder
        await ValidateLicenseAsync();

        try
        {
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return new ReorderFaqResponse
                { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.WrongContentIssueType) };
            }

            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);

            if (faqModelConverters.Count == 0)
            {
                return new ReorderFaqResponse
                { IsSuccess = false, Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter) };
            }

            var newFaqList = new List<FaqModel>();
            var savedFaqs = FaqModelHelpers.DeserializeFaqList(contentIssue.SuggestedText);
            savedFaqs = FaqModelHelpers.SyncCurrentFaqsFromCms(savedFaqs, currentCmsFaqs);

            // Ids that match no synced row are ignored rather than failing the request.
            foreach (var faqId in input.OrderedIds)
            {
                var faq = savedFaqs.FirstOrDefault(x => x.Id == faqId);

                if (faq == null)
                {
                    continue;
                }

                newFaqList.Add(faq);
            }

            // Rows missing from OrderedIds are kept, not dropped, so a partial order never loses
            // FAQs.
            newFaqList.InsertRange(0, savedFaqs.Where(x => !input.OrderedIds.Contains(x.Id)));

            await UpdateContentIssueAsync(input.ContentIssueId.Value, newFaqList, cancellationToken);

            var faqs = FaqModelHelpers.ConvertToViewModels(faqModelConverters, newFaqList, currentCmsFaqs);

            return new ReorderFaqResponse
            {
                IsSuccess = true,
                Data = faqs,
                Message = null
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new ReorderFaqResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToReorder)
            };
        }
    }

    /// <summary>
    /// Has AI rewrite one unlocked row, either whole or just its question or answer, and returns
    /// only that row. The issue is synced and reloaded first, so the row being rewritten is already
    /// stored.
    /// </summary>
    public async Task<SuggestFaqResponse> SuggestFaqAsync(SuggestFaqInput input, CancellationToken cancellationToken)
    {
        await ValidateLicenseAsync();

        try
        {
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return BuildSuggestFaqFailure(LocalizationResources.ContentIssue.WrongContentIssueType);
            }

            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);

            if (faqModelConverters.Count == 0)
            {
                return BuildSuggestFaqFailure(LocalizationResources.Faq.CannotResolveFaqModelConverter);
            }

            (var faqList, contentIssue, var syncSuccess) = await SyncFaqContentIssueAsync(contentIssue, currentCmsFaqs, cancellationToken);
            // The sync saves the merged list and swaps in the reloaded issue; a failed reload
            // stops here with FailToUpdate.
            if (!syncSuccess)
            {
                return BuildSuggestFaqFailure(LocalizationResources.Faq.General.FailToUpdate);
            }

            var faq = faqList.FirstOrDefault(x => x.Id == input.Id);

            if (faq == null)
            {
                return new SuggestFaqResponse
                {
                    IsSuccess = false,
                    Message = string.Format(_localizationService.Translate(() => LocalizationResources.Faq.NotFound), input.Id)
                };
            }
            // Locked rows may not be rewritten by AI; the NotFound check above runs first.
            if (faq.Locked)
            {
                return BuildSuggestFaqFailure(LocalizationResources.Faq.FaqIsLocked);
            }

            // For existing FAQs, get the latest from CMS to ensure we're regenerating based on current content
            if (faq.Status == FaqStatus.Existing)
            {
                // An Existing row is refreshed from the live CMS text before prompting, while rows
                // already edited keep their edits.
                var cmsFaq = currentCmsFaqs.FirstOrDefault(x => x.Id == faq.Id);
                if (cmsFaq != null)
                {
                    faq.Question = cmsFaq.Question;
                    faq.Answer = cmsFaq.Answer;
                }
            }

            // The row itself, after any refresh, is handed to the generator as CurrentFaq next to
            // the prompt type.
            var additionalParameters = new AdditionalParameters
            {
                ["FaqGenerationPromptType"] = input.FaqGenerationPromptType,
                ["CurrentFaq"] = faq
            };

            // The boolean flags match those in GenerateFaqs, so single-row and whole-list
            // generation call the generator the same way.
            var suggestedText = await _textGenerator.SuggestTextForContentIssueAsync(contentIssue, false, false, false, true, false, additionalParameters, cancellationToken);

            // A generator error is returned to the editor untranslated, and nothing is saved.
            if (!string.IsNullOrWhiteSpace(suggestedText.ErrorMessage))
            {
                return new SuggestFaqResponse
                {
                    IsSuccess = false,
                    Message = suggestedText.ErrorMessage
                };
            }

            // Parse API result and update the FAQ
            switch (input.FaqGenerationPromptType)
            {
                // The full rewrite expects a JSON FAQ; if it does not parse, question and answer
                // stay as they were.
                case FaqGenerationPromptType.RewriteExisting:
                    // Parse the JSON response from API
                    var apiFaq = FaqModelHelpers.DeserializeFaq(suggestedText.SuggestedText);
                    if (apiFaq != null)
                    {
                        faq.Question = apiFaq.Question;
                        faq.Answer = apiFaq.Answer;

                        // If it was Existing, update status to ExistingModified
                        if (faq.Status == FaqStatus.Existing)
                        {
                            faq.Status = FaqStatus.ExistingModified;
                        }
                    }
                    break;

                // The partial rewrites take the raw generated text as the new question or answer,
                // with no parsing.
                case FaqGenerationPromptType.RewriteExistingQuestion:
                    faq.Question = suggestedText.SuggestedText;
                    break;

                case FaqGenerationPromptType.RewriteExistingAnswer:
                    faq.Answer = suggestedText.SuggestedText;
                    break;
            }

            // If the FAQ was Existing, it's now been modified
            if (faq.Status == FaqStatus.Existing)
            {
                // This applies to every prompt type, so a row that was Existing leaves this method
                // as ExistingModified whichever field was rewritten.
                faq.Status = FaqStatus.ExistingModified;
            }

            // The whole list is saved, so edits to other rows are kept; only this row changed in
            // memory.
            await UpdateContentIssueAsync(input.ContentIssueId!.Value, faqList, cancellationToken);

            // The converter is picked using the row's CMS counterpart, if one exists.
            var converter = FaqModelHelpers.ResolveConverter(faqModelConverters, faq, currentCmsFaqs.FirstOrDefault(x => x.Id == faq.Id));
            var faqViewModel = FaqModelHelpers.ConvertToViewModel(converter, faq, null);

            return new SuggestFaqResponse
            {
                IsSuccess = true,
                Data = faqViewModel
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
        }

        // Reached only after the catch above has logged an exception, since every path inside the
        // try returns.
        return BuildSuggestFaqFailure(LocalizationResources.Faq.General.FailToSuggest);
    }

    /// <summary>
    /// Regenerates the whole list with AI. The synced rows go to the prompt as CurrentFaqs, and
    /// MergeFaqs fits the output in so that locked rows survive and unlocked rows keep their ids.
    /// The merged result replaces SuggestedText.
    /// </summary>
    public async Task<SuggestFaqsResponse> SuggestFaqsAsync(SuggestFaqsInput input, CancellationToken cancellationToken)
    {
        await ValidateLicenseAsync();

        try
        {
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return new SuggestFaqsResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.WrongContentIssueType)
                };
            }

            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);

            if (faqModelConverters.Count == 0)
            {
                return new SuggestFaqsResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter)
                };
            }

            (var currentFaqs, contentIssue, var syncSuccess) = await SyncFaqContentIssueAsync(contentIssue, currentCmsFaqs, cancellationToken);
            if (!syncSuccess)
            {
                return new SuggestFaqsResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToUpdate)
                };
            }

            var additionalParameters = new AdditionalParameters
            {
                ["FaqGenerationPromptType"] = FaqGenerationPromptType.RegenerateAll,
                ["CurrentFaqs"] = currentFaqs
            };

            (var errorMessage, var suggestedFaqs) = await GenerateFaqs(contentIssue, additionalParameters, cancellationToken);
            // GenerateFaqs returns an empty list together with the error, so nothing is merged or
            // saved on failure.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return new SuggestFaqsResponse { IsSuccess = false, Message = errorMessage };
            }

            // Locked rows pass through unchanged, and unlocked rows take suggested text by id or
            // by position; see MergeFaqs for a worked example.
            var mergedFaqs = MergeFaqs(currentFaqs, suggestedFaqs);

            await UpdateContentIssueAsync(input.ContentIssueId!.Value, mergedFaqs, cancellationToken);

            var faqs = FaqModelHelpers.ConvertToViewModels(faqModelConverters, mergedFaqs, currentCmsFaqs);

            return new SuggestFaqsResponse
            {
                IsSuccess = true,
                Data = faqs,
                Message = null
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new SuggestFaqsResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToSuggest)
            };
        }
    }

    /// <summary>
    /// Deletes one row. A row with no CMS counterpart is removed from the list outright, while a
    /// row whose id is in the current CMS FAQs is only flagged ShouldDelete, which RestoreAsync can
    /// clear.
    /// </summary>
    public async Task<HandleFaqDeletionResponse> HandleDeletionAsync(HandleFaqDeletionInput input, CancellationToken cancellationToken)
    {
        await ValidateLicenseAsync();

        try
        {
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return new HandleFaqDeletionResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.WrongContentIssueType)
                };
            }

            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);
            if (faqModelConverters.Count == 0)
            {
                return new HandleFaqDeletionResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter)
                };
            }

            var savedFaqs = FaqModelHelpers.DeserializeFaqList(contentIssue.SuggestedText);
            savedFaqs = FaqModelHelpers.SyncCurrentFaqsFromCms(savedFaqs, currentCmsFaqs);

            var faq = savedFaqs.FirstOrDefault(x => x.Id == input.Id);

            if (faq == null)
            {
                return new HandleFaqDeletionResponse
                {
                    IsSuccess = false,
                    Message = string.Format(_localizationService.Translate(() => LocalizationResources.Faq.NotFound), input.Id)
                };
            }

            // Presence in the CMS list, not the row's Status, decides between removing and
            // flagging.
            var existsInCms = currentCmsFaqs.FirstOrDefault(x => x.Id == faq.Id) != null;

            if (!existsInCms)
            {
                // New FAQ that doesn't exist in CMS yet - just remove from list
                savedFaqs.Remove(faq);
            }
            else
            {
                // Existing FAQ - mark for deletion
                faq.ShouldDelete = true;
            }

            await UpdateContentIssueAsync(input.ContentIssueId!.Value, savedFaqs, cancellationToken);

            var faqs = FaqModelHelpers.ConvertToViewModels(faqModelConverters, savedFaqs, currentCmsFaqs);

            return new HandleFaqDeletionResponse
            {
                IsSuccess = true,
                Data = faqs,
                Message = null
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new HandleFaqDeletionResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToDelete)
            };
        }
    }

    /// <summary>
    /// Clears a deletion flag. New rows cannot be restored because they have no CMS original, and
    /// an Existing row just loses ShouldDelete. Any other status, such as ExistingModified, is
    /// reset to Existing with question and answer cleared to empty strings and ShouldDelete off.
    /// </summary>
    public async Task<RestoreFaqResponse> RestoreAsync(RestoreFaqInput input, CancellationToken cancellationToken)
    {
        await ValidateLicenseAsync();

        try
        {
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return new RestoreFaqResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.ContentIssue.WrongContentIssueType)
                };
            }

            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);
            if (faqModelConverters.Count == 0)
            {
                return new RestoreFaqResponse
                {
                    IsSuccess = false,
                    Message = _localizationService.Translate(() => LocalizationResources.Faq.CannotResolveFaqModelConverter)
                };
            }

            var savedFaqs = FaqModelHelpers.DeserializeFaqList(contentIssue.SuggestedText);
            savedFaqs = FaqModelHelpers.SyncCurrentFaqsFromCms(savedFaqs, currentCmsFaqs);

            var faq = savedFaqs.FirstOrDefault(x => x.Id == input.Id);

            if (faq == null)
            {
                return new RestoreFaqResponse
                {
                    IsSuccess = false,
                    Message = string.Format(_localizationService.Translate(() => LocalizationResources.Faq.NotFound), input.Id)
                };
            }

            // The id is formatted into this message, as with NotFound.
            if (faq.Status == FaqStatus.New)
            {
                return new RestoreFaqResponse
                {
                    IsSuccess = false,
                    Message = string.Format(_localizationService.Translate(() => LocalizationResources.Faq.CannotRestoreItemThatNotExistInCms), input.Id)
                };
            }

            // FAQ exists in CMS
            if (faq.Status == FaqStatus.Existing)
            {
                // Just clear the ShouldDelete flag, keep the current values
                faq.ShouldDelete = false;
            }
            else
            {
                // Otherwise reset to Existing with empty values
                faq.Status = FaqStatus.Existing;
                // Clearing drops the stored edit text, so the row no longer carries its own
                // question and answer.
                faq.Question = string.Empty;
                faq.Answer = string.Empty;
                faq.ShouldDelete = false;
            }

            await UpdateContentIssueAsync(input.ContentIssueId!.Value, savedFaqs, cancellationToken);

            var faqs = FaqModelHelpers.ConvertToViewModels(faqModelConverters, savedFaqs, currentCmsFaqs);

            return new RestoreFaqResponse
            {
                IsSuccess = true,
                Data = faqs,
                Message = null
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return new RestoreFaqResponse
            {
                IsSuccess = false,
                Message = _localizationService.Translate(() => LocalizationResources.Faq.General.FailToDelete)
            };
        }
    }

    /// <summary>
    /// Fills the target issue's list with translations of another issue's FAQs. Both issues are
    /// synced and saved, and the source rows not flagged for deletion are sent to the generator
    /// with the target culture and the target's locked rows. Generation runs against the source
    /// issue, and MergeTranslatedFaqs fits the output into the target list before saving.
    /// </summary>
    public async Task<TranslateFaqsResponse> TranslateFaqsAsync(TranslateFaqsInput input, CancellationToken cancellationToken)
    {
        await ValidateLicenseAsync();

        try
        {
            // Load the FAQ content issue to translate into.
            var contentIssue = await GetContentIssueEntityAsync(input.ContentIssueId!.Value);

            if ((ContentIssueType)contentIssue.ContentIssueType != ContentIssueType.Faq)
            {
                return BuildTranslateFaqsFailure(LocalizationResources.ContentIssue.WrongContentIssueType);
            }

            // Shared-block issues are translated only when the helper reports them translatable;
            // other issues skip this check.
            if (contentIssue.IsSharedBlockContentIssue() && !ContentIssueHelpers.IsSharedBlockContentIssueTranslatable(_contentTypeRepository, contentIssue))
            {
                return BuildTranslateFaqsFailure(LocalizationResources.Faq.ContentIssueNotTranslatable);
            }

            var currentCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(contentIssue, null, out var faqModelConverters);

            if (faqModelConverters.Count == 0)
            {
                return BuildTranslateFaqsFailure(LocalizationResources.Faq.CannotResolveFaqModelConverter);
            }

            // The source issue is loaded and synced too, which writes its merged list back to its
            // own SuggestedText. Its converters are discarded because only the target list is
            // rendered.
            var sourceContentIssue = await GetContentIssueEntityAsync(input.SourceContentIssueId!.Value);
            var sourceCmsFaqs = _contentIssueContentLoader.GetCurrentCmsFaqs(sourceContentIssue, null, out _);
            var (sourceFaqModels, resolvedSourceContentIssue, sourceSyncSuccess) = await SyncFaqContentIssueAsync(
                sourceContentIssue,
                sourceCmsFaqs,
                cancellationToken);

            if (!sourceSyncSuccess)
            {
                return BuildTranslateFaqsFailure(LocalizationResources.Faq.General.FailToUpdate);
            }

            (var faqList, contentIssue, var syncSuccess) = await SyncFaqContentIssueAsync(contentIssue, currentCmsFaqs, cancellationToken);
            // The target is synced after the source, and its reloaded entity replaces contentIssue
            // before its language is read below.
            if (!syncSuccess)
            {
                return BuildTranslateFaqsFailure(LocalizationResources.Faq.General.FailToUpdate);
            }

            // Rows flagged for deletion in the source are not translated.
            sourceFaqModels = sourceFaqModels.Where(x => !x.ShouldDelete).ToList();
            // Unedited Existing source rows are swapped for their live CMS versions, while New or
            // modified rows keep their saved text; the collection expression runs the lazy
            // iterator once.
            sourceFaqModels = [.. PopulateCmsFaqData(sourceCmsFaqs, sourceFaqModels)];

            // TargetCulture comes from the target issue's content language, and only the target's
            // locked rows are passed as CurrentFaqs.
            var additionalParameters = new AdditionalParameters
            {
                ["FaqGenerationPromptType"] = FaqGenerationPromptType.Translate,
                ["TargetCulture"] = CultureHelpers.GetCultureInfo(contentIssue.OwnerContentLanguage),
                ["CurrentFaqs"] = faqList.Where(x => x.Locked),
                ["SourceFaqs"] = sourceFaqModels
            };

            (var errorMessage, var translatedFaqs) = await GenerateFaqs(resolvedSourceContentIssue, additionalParameters, cancellationToken);
            // Generation is called with the resolved source issue, not the target; an error
            // message is returned untranslated and nothing is saved.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return new TranslateFaqsResponse { IsSuccess = false, Message = errorMessage };
            }

            // The source issue's language code is written into TranslatedFrom on every resulting
            // row.
            var mergedFaqs = MergeTranslatedFaqs(faqList, translatedFaqs, resolvedSourceContentIssue.OwnerContentLanguage);

            await UpdateContentIssueAsync(input.ContentIssueId!.Value, mergedFaqs, cancellationToken);

            var faqs = FaqModelHelpers.ConvertToViewModels(faqModelConverters, mergedFaqs, currentCmsFaqs);

            return new TranslateFaqsResponse
            {
                IsSuccess = true,
                Data = faqs
            };
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            return BuildTranslateFaqsFailure(LocalizationResources.Faq.General.FailToTranslate);
        }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Returns the <c>SuggestedText</c> rows of the content issue merged with the CMS Faq content, after saving them and reloading the content issue.
    /// </summary>
    private async Task<(List<FaqModel> FaqModels, ContentIssue ContentIssue, bool Success)> SyncFaqContentIssueAsync(
        ContentIssue contentIssue,
        List<FaqModel> currentCmsFaqs,
        CancellationToken cancellationToken)
    {
        // The merged rows are saved before the reload, so the returned entity already carries the
        // returned list in SuggestedText.
        var savedFaqs = FaqModelHelpers.DeserializeFaqList(contentIssue.SuggestedText);
        var faqList = FaqModelHelpers.SyncCurrentFaqsFromCms(savedFaqs, currentCmsFaqs);

        await UpdateContentIssueAsync(contentIssue.Id, faqList, cancellationToken);

        var updatedContentIssue = await _contentIssueRepository.GetByIdAsync(contentIssue.Id, cancellationToken);

        // A missing issue after the write reports failure, but the merged list and the original
        // entity are still returned.
        if (updatedContentIssue is null)
        {
            return (faqList, contentIssue, false);
        }

        return (faqList, updatedContentIssue, true);
    }

    /// <summary>
    /// Writes only the SuggestedText column through a name-to-value map. An empty list stores null
    /// rather than an empty JSON array, and the null-forgiving operator lets that null into the
    /// object-typed dictionary.
    /// </summary>
    private async Task UpdateContentIssueAsync(Guid id, List<FaqModel> suggestedFaqList, CancellationToken cancellationToken)
    {
        var suggestedText = suggestedFaqList.Count == 0
            ? null
            : UnifiedJsonSerializer.Serialize(suggestedFaqList);

        var updatedValues = new Dictionary<string, object>
        {
            { nameof(ContentIssue.SuggestedText), suggestedText! }
        };

        await _contentIssueRepository.UpdateByIdAsync(id, updatedValues, cancellationToken);
    }

    /// <summary>
    /// Reads without cancellation and throws EntityNotFoundException with a localized message when
    /// the issue is absent. Every public method calls it inside its try block, so the exception
    /// becomes a failure response.
    /// </summary>
    private async Task<ContentIssue> GetContentIssueEntityAsync(Guid id)
    {
        var contentIssue = await _contentIssueRepository.GetByIdAsync(id, CancellationToken.None);

        if (contentIssue == null)
        {
            throw new EntityNotFoundException(_localizationService.Translate(() => LocalizationResources.ContentIssue.ContentIssueNotFound));
        }

        return contentIssue;
    }

    /// <summary>
    /// Runs two license gates in order: the authorized-users feature for the value from
    /// PrincipalHelpers.GetEmailOrUsername, then the bring-your-own-AI feature checked against the
    /// resolved AI connector. Callers invoke it before their try blocks, so any exception
    /// propagates.
    /// </summary>
    private async Task ValidateLicenseAsync()
    {
        await _licenseValidator.EnsureAuthorizedUsersFeatureAsync(PrincipalHelpers.GetEmailOrUsername(null));
        var connector = await _serviceConnectorResolver.ResolveAsync();
        await _licenseValidator.EnsureBringYourOwnAiFeatureAsync(connector);
    }

    /// <summary>
    /// New rows get only question, answer and status New; Id, Locked and the other fields keep
    /// whatever FaqModel sets by default.
    /// </summary>
    private static FaqModel CreateFaqModel(CreateFaqInput input)
    {
        return new FaqModel
        {
            Question = input.Question, Answer = input.Answer, Status = FaqStatus.New
        };
    }

    /// <summary>
    /// Both fields are replaced together, taking whatever the input holds for each.
    /// </summary>
    private static void UpdateFaqModel(FaqModel faq, UpdateFaqInput input, bool hasCurrentFaq)
    {
        faq.Question = input.Question;
        faq.Answer = input.Answer;

        // Only set to ExistingModified if FAQ exists in CMS, otherwise it's a new FAQ
        faq.Status = hasCurrentFaq ? FaqStatus.ExistingModified : FaqStatus.New;
    }

    /// <summary>
    /// A lazy iterator that yields, for each saved row, the CMS FAQ with the same id when the row
    /// is Existing, and otherwise the saved row itself. Example: saved [A Existing, B
    /// ExistingModified, C New] with CMS [A', B'] yields [A', B, C].
    /// </summary>
    private IEnumerable<FaqModel> PopulateCmsFaqData(List<FaqModel> cmsFaqs, List<FaqModel> faqModels)
    {
        foreach (var faqModel in faqModels)
        {
            var cmsFaq = cmsFaqs.FirstOrDefault(x => x.Id == faqModel.Id);

            if (cmsFaq is null || faqModel.Status != FaqStatus.Existing)
            {
                yield return faqModel;
            }
            else
            {
                yield return cmsFaq;
            }
        }
    }

    /// <summary>
    /// Merges two FAQ lists treating FaqModel.Id as the primary identity (not position).
    /// - Matches by Id first
    /// - Unmatched current FAQs pair with new suggestions by position
    /// - Preserves the structure of the current list, only updating question/answer for matched/paired FAQs
    /// </summary>
    private static List<FaqModel> MergeFaqs(List<FaqModel> currentFaqs, List<FaqModel> suggestedFaqs)
    {
        // Create a copy of suggested FAQs that we'll track
        var unmatchedSuggestions = new List<FaqModel>(suggestedFaqs);

        // Despite its name, this map indexes every suggestion by Id for lookup; TryAdd keeps the
        // first suggestion when ids repeat.
        var usedSuggestions = new Dictionary<Guid, FaqModel>();

        // Build a map of suggestions by Id for quick lookup
        foreach (var suggestion in suggestedFaqs)
        {
            usedSuggestions.TryAdd(suggestion.Id, suggestion);
        }

        // Capacity covers the case where every current row and every suggestion is kept.
        var result = new List<FaqModel>(currentFaqs.Count + suggestedFaqs.Count);
        var processedIds = new HashSet<Guid>();

        // Process current FAQs - check if they have matching Id in suggestions
        foreach (var current in currentFaqs)
        {
            // Skips a repeated id in the current list, so each id appears at most once in the
            // result.
            if (processedIds.Contains(current.Id)) continue; // Skip if already paired

            // A locked row is kept as it is. A suggestion with the same id stays in the pool, so
            // it may still pair by position with a later unlocked row, or it is skipped at the end
            // because its id is already processed.
            if (current.Locked)
            {
                // Locked FAQs: always keep them unchanged, ignore suggestions
                result.Add(current);
                processedIds.Add(current.Id);
            }
            else
            {
                // Unlocked FAQs: check if there's a suggestion with matching Id
                if (usedSuggestions.TryGetValue(current.Id, out var matchedSuggestion))
                {
                    // Update current FAQ with suggested question/answer, mark as modified
                    var updated = MergeFaqModel(current, matchedSuggestion);
                    // MergeFaqModel does not copy Status, so a New row keeps the FaqModel default
                    // here, while any other row becomes ExistingModified.
                    if (current.Status != FaqStatus.New)
                    {
                        updated.Status = FaqStatus.ExistingModified;
                    }
                    result.Add(updated);
                    processedIds.Add(current.Id);
                    unmatchedSuggestions.Remove(matchedSuggestion);
                }
                else if (unmatchedSuggestions.Count > 0)
                {
                    // No matching Id - pair with next unmatched suggestion by position
                    var suggestion = unmatchedSuggestions[0];
                    // Positional pairing takes the first remaining suggestion; the merged row
                    // keeps the current id and lock, and Status is not copied here either.
                    var updated = MergeFaqModel(current, suggestion);
                    // Keep the current FAQ's Id and Locked since we're updating it
                    result.Add(updated);
                    processedIds.Add(current.Id);
                    unmatchedSuggestions.Remove(suggestion);
                }
            }
        }

        // Add any remaining unmatched suggestions at the end
        foreach (var suggestion in unmatchedSuggestions)
        {
            // Leftover suggestions are appended under their own ids unless that id is already in
            // the result. Example: current [A locked, B, C] with suggestions [S1 carrying B's id,
            // S2, S3] gives [A, B with S1's text, C with S2's text, S3].
            if (!processedIds.Contains(suggestion.Id))
            {
                result.Add(suggestion);
                processedIds.Add(suggestion.Id);
            }
        }

        return result;
    }

    /// <summary>
    /// Merges a current FAQ with a suggested FAQ, keeping the Id and Locked of the current FAQ
    /// but updating Question and Answer from the suggestion.
    /// </summary>
    private static FaqModel MergeFaqModel(FaqModel existing, FaqModel suggested)
    {
        // Builds a new object rather than changing either input; Status is left unset, so callers
        // that need one assign it afterwards.
        return new FaqModel
        {
            Id = existing.Id, // Preserve existing Id
            Question = suggested.Question, // Update with new suggestion
            Answer = suggested.Answer, // Update with new suggestion
            Locked = existing.Locked, // Preserve lock status
            ShouldDelete = false, // Reset deletion flag
            TranslatedFrom = string.Empty // Clear translation source marker
        };
    }

    /// <summary>
    /// Merges current FAQs with translated FAQs, preserving locked FAQs and filling in translations.
    /// Treats FaqModel.Id as the primary identity (not position).
    /// </summary>
    /// <param name="sourceLanguage">The language code of the source FAQs, used to populate TranslatedFrom field.</param>
    private static List<FaqModel> MergeTranslatedFaqs(List<FaqModel> currentFaqs, List<FaqModel> translatedFaqs, string sourceLanguage)
    {
        var result = new List<FaqModel>();
        var processedIds = new HashSet<Guid>();

        // With no target rows, the translations are taken whole; otherwise the target rows are
        // walked in order, and each unlocked one takes the next unused translation.
        if (currentFaqs.Count > 0)
        {
            // Create a copy of translated FAQs that we'll track
            var unmatchedTranslations = new List<FaqModel>(translatedFaqs);

            // Build a map of translations by Id for quick lookup
            var translationsById = new Dictionary<Guid, FaqModel>();
            foreach (var translation in translatedFaqs)
            {
                // TryAdd keeps the first translation when an id repeats.
                translationsById.TryAdd(translation.Id, translation);
            }

            // Track which IDs exist in current FAQs to detect new translations
            var currentFaqIds = new HashSet<Guid>(currentFaqs.Select(x => x.Id));

            // Process current FAQs - check if they have matching Id in translations
            foreach (var current in currentFaqs)
            {
                // Locked target rows are kept unchanged, and a translation with the same id is
                // removed from the pool so it cannot be appended later.
                if (current.Locked)
                {
                    // Locked FAQs: keep from current, remove from unmatched translations
                    if (!processedIds.Contains(current.Id))
                    {
                        result.Add(current);
                        processedIds.Add(current.Id);
                        if (translationsById.TryGetValue(current.Id, out var lockedTranslation))
                        {
                            unmatchedTranslations.Remove(lockedTranslation);
                        }
                    }
                }
                else
                {
                    // Unlocked FAQs without translated data are marked for deletion
                    if (unmatchedTranslations.Count <= 0)
                    {
                        // Once translations run out, remaining unlocked rows of any status but New
                        // are kept and flagged ShouldDelete; New rows with no translation are left
                        // out of the result.
                        if (processedIds.Contains(current.Id))
                        {
                            continue;
                        }

                        if (current.Status is not FaqStatus.New)
                        {
                            if (!current.ShouldDelete)
                            {
                                // In this unlocked branch the expression always evaluates to true.
                                current.ShouldDelete = !current.Locked;
                            }

                            result.Add(current);
                            processedIds.Add(current.Id);
                        }

                        continue;
                    }

                    if (!processedIds.Contains(current.Id))
                    {
                        // Translations are consumed by position, always taking the head of the
                        // pool.
                        var translation = unmatchedTranslations[index: 0];

                        // Skip if the translation's Id belongs to a current FAQ
                        if (currentFaqIds.Contains(translation.Id))
                        {
                            // When that translation's id belongs to a target row, this target row
                            // is passed over without being added, and the translation stays at the
                            // head of the pool.
                            continue;
                        }

                        // The translated text goes onto the target row's id and lock.
                        var updatedFaq = MergeFaqModel(current, translation);
                        result.Add(updatedFaq);
                        processedIds.Add(updatedFaq.Id);
                        unmatchedTranslations.Remove(translation);
                    }
                }
            }

            // Add any remaining unmatched translations at the end (new translations)
            if (unmatchedTranslations.Count > 0)
            {
                foreach (var translation in unmatchedTranslations)
                {
                    // Remaining translations are appended under their own ids. Example: target [L
                    // locked, E1, E2] with translations [T1, T2, T3] carrying fresh ids gives [L,
                    // E1 with T1's text, E2 with T2's text, T3]. With only [T1], E2 is kept and
                    // flagged ShouldDelete unless it is New.
                    if (!processedIds.Contains(translation.Id))
                    {
                        result.Add(translation);
                        processedIds.Add(translation.Id);
                    }
                }
            }
        }
        else
        {
            result.AddRange(translatedFaqs);
        }

        // Set TranslatedFrom on all faqs
        foreach (var faq in result)
        {
            // Runs after the merge, so it also sets TranslatedFrom on locked rows and replaces the
            // empty value that MergeFaqModel writes.
            faq.TranslatedFrom = sourceLanguage;
        }

        return result;
    }

    /// <summary>
    /// Calls the generator with the same flags as the single-row path and parses its text as a FAQ
    /// list only when there is no error message; on error an empty list comes back together with
    /// the message.
    /// </summary>
    private async Task<(string ErrorMessage, List<FaqModel> SuggestedFaqs)> GenerateFaqs(ContentIssue contentIssue, AdditionalParameters additionalParameters, CancellationToken cancellationToken)
    {
        var response = await _textGenerator.SuggestTextForContentIssueAsync(contentIssue, false, false, false, true, false, additionalParameters, cancellationToken);
        var suggestedFaqs = string.IsNullOrWhiteSpace(response.ErrorMessage)
            ? FaqModelHelpers.DeserializeFaqList(response.SuggestedText)
            : new List<FaqModel>();

        return (response.ErrorMessage, suggestedFaqs);
    }

    /// <summary>
    /// Wraps the passed key in a lambda so it goes through the same Translate overload as the
    /// inline calls.
    /// </summary>
    private TranslateFaqsResponse BuildTranslateFaqsFailure(string localizationKey)
    {
        return new TranslateFaqsResponse
        {
            IsSuccess = false,
            Message = _localizationService.Translate(() => localizationKey)
        };
    }

    /// <summary>
    /// Same pattern as BuildTranslateFaqsFailure, for single-row suggestion responses.
    /// </summary>
    private SuggestFaqResponse BuildSuggestFaqFailure(string message)
    {
        return new SuggestFaqResponse
        {
            IsSuccess = false,
            Message = _localizationService.Translate(() => message)
        };
    }
    #endregion
}
#pragma warning restore EPS002

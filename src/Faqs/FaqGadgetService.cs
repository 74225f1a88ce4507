/*
 * Exposes the FAQ gadget operations (load, generate, rewrite one, translate and save a draft) and
 * wraps each one so that a FaqGadgetRefusedException becomes an unsuccessful response instead of
 * an error. The constructor builds one access object and one content reader and shares them with
 * every helper, so all of them apply the same edit and lock rules. Each AI operation follows the
 * same steps. It resolves the target list, returns the stored rows unchanged when the list is not
 * writable, and reads the stored rows by id. It then lets the AI produce FAQs and merges the
 * stored status back onto the results by id.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.ContentLoaders;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.Logging;
using EPiServer.Security;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Linq;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using System.Text.Json.Serialization.Metadata;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal class FaqGadgetService : IFaqGadgetService
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(FaqGadgetService));
    private readonly FaqGadgetRefusals _refusals;
    private readonly FaqGadgetTargetResolver _targets;
    private readonly FaqGadgetRowReader _rows;
    private readonly FaqGadgetAi _ai;
    private readonly FaqGadgetDraftSaver _saver;

    public FaqGadgetService(
        ICommonDraftContentResolver commonDraftContentResolver,
        FaqModelConverterRegistry faqModelConverterRegistry,
        TextSuggestionService textSuggestionService,
        IPropertyLoader propertyLoader,
        IContentTypeRepository contentTypeRepository,
        ILocalizationService localizationService,
        IContentAccessEvaluator contentAccessEvaluator,
        IPrincipalAccessor principalAccessor,
        IContentRepository contentRepository,
        IEnumerable<IContentLockEvaluator> contentLockEvaluators = null)
    {
        // contentLockEvaluators defaults to null, and whatever is passed here is the only lock
        // input for every helper built below.
        var access = new FaqGadgetAccess(contentAccessEvaluator, principalAccessor, contentLockEvaluators);
        var contentReader = new FaqGadgetContentReader(commonDraftContentResolver, contentRepository, access);
        var sourceResolver = new FaqGadgetSourceResolver(contentReader, propertyLoader, contentTypeRepository, access);
        _refusals = new FaqGadgetRefusals(localizationService);
        _targets = new FaqGadgetTargetResolver(
            contentReader,
            access,
            sourceResolver,
            faqModelConverterRegistry,
            contentTypeRepository,
            _refusals);
        _rows = new FaqGadgetRowReader(contentReader, access);
        _ai = new FaqGadgetAi(textSuggestionService, _refusals);
        _saver = new FaqGadgetDraftSaver(
            contentReader,
            access,
            _rows,
            faqModelConverterRegistry,
            propertyLoader,
            contentRepository,
            _refusals);
    }

    /// <summary>
    /// Load runs synchronously, and Task.FromResult only wraps its result to fit the async
    /// interface.
    /// </summary>
    public Task<FaqGadgetResponse> LoadAsync(FaqGadgetLoadInput input) =>
        Task.FromResult(Respond(() => Load(input.ContextContentId, input.TargetPropertyPath, input.Language)));

    public Task<FaqGadgetResponse> GenerateAsync(FaqGadgetGenerateInput input, CancellationToken cancellationToken) =>
        RespondAsync(async () =>
        {
            var list = _targets.ResolveTrusted(input, requireWritable: false);
            // A read-only list is not an error. The caller gets the stored rows with IsWritable
            // false and no AI call is made.
            if (!list.IsWritable)
            {
                return ReadOnlyAnswer(list);
            }

            var source = RequireSource(list);
            var generation = new FaqGadgetAi.Generation(
                list,
                source,
                input,
                ToModels(input.CurrentFaqs));
            // Rows are read only after the source check has passed. They give CreateItems the
            // stored SourceType, VersionStatus and CanEdit for each id the AI returns.
            var rowsById = ReadRowsById(list);
            // A full regeneration also receives the ids of stored rows the current user cannot
            // edit. Append-only suggestion does not need them.
            var faqs = input.AppendOnly
                ? await _ai.SuggestMoreAsync(generation, cancellationToken)
                : await _ai.RegenerateAllAsync(generation, GetLockedFaqIds(rowsById), cancellationToken);
            return CreateData(list, CreateItems(faqs, rowsById));
        });

    public Task<FaqGadgetResponse> RegenerateAsync(FaqGadgetRegenerateInput input, CancellationToken cancellationToken) =>
        RespondAsync(async () =>
        {
            var list = _targets.ResolveTrusted(input, requireWritable: false);
            if (!list.IsWritable)
            {
                return ReadOnlyAnswer(list);
            }

            var source = RequireSource(list);
            // Only these three prompt types are accepted. Any other value is refused with the
            // generic FailToSuggest message before any FAQ lookup.
            switch (input.FaqGenerationPromptType)
            {
                case FaqGenerationPromptType.TranslateExisting:
                case FaqGenerationPromptType.GenerateWithExistingRephrased:
                case FaqGenerationPromptType.GenerateWithNoneRephrased:
                    break;
                default:
                    throw _refusals.Because(() => LocalizationResources.Faq.General.FailToSuggest);
            }

            var generation = new FaqGadgetAi.Generation(
                list,
                source,
                input,
                ToModels(input.CurrentFaqs));
            // The FAQ to rewrite is looked up in the client-sent CurrentFaqs by id, not in the
            // stored rows. An unknown id is refused as NotFound.
            var faq = generation.CurrentFaqs.FirstOrDefault(x => x.Id == input.FaqId)
                      ?? throw _refusals.Because(() => LocalizationResources.Faq.NotFound);
            var rowsById = ReadRowsById(list);
            // The lock check uses stored rows, so a row locked in storage is refused even if the
            // client sent it. A new row that has no stored id is never in the set and passes.
            if (GetLockedFaqIds(rowsById).Contains(faq.Id))
            {
                throw _refusals.CannotBeEdited();
            }

            var faqs = await _ai.RewriteAsync(generation, faq, input.FaqGenerationPromptType, cancellationToken);
            return CreateData(list, CreateItems(faqs, rowsById));
        });

    public Task<FaqGadgetResponse> TranslateAsync(FaqGadgetTranslateInput input, CancellationToken cancellationToken) =>
        RespondAsync(async () =>
        {
            var list = _targets.ResolveTrusted(input, requireWritable: false);
            if (!list.IsWritable)
            {
                return ReadOnlyAnswer(list);
            }

            // Translation calls no RequireSource, so it works on lists that have no source text.
            var rowsById = ReadRowsById(list);
            var faqs = await _ai.TranslateAsync(list, input, ToModels(input.SourceFaqs), cancellationToken);
            return CreateData(list, CreateItems(faqs, rowsById));
        });

    public Task<FaqGadgetResponse> SaveDraftAsync(FaqGadgetSaveDraftInput input) =>
        Task.FromResult(Respond(() =>
        {
            // Saving is the only operation that requires a writable list. The save also runs
            // before the try, so its own failures are not reported as reload failures.
            var resolved = _targets.ResolveTrusted(input, requireWritable: true);
            _saver.Save(resolved, input.Faqs, input.BaselineFaqs);
            try
            {
                // The reload uses the caller's ids when they are given, otherwise the resolved
                // target link and path. The response then shows the saved state in the same
                // language.
                return Load(
                    string.IsNullOrWhiteSpace(input.ContextContentId) ? resolved.Target.ContentLink : input.ContextContentId,
                    string.IsNullOrWhiteSpace(input.TargetPropertyPath) ? resolved.PropertyPath : input.TargetPropertyPath,
                    resolved.Language);
            }
            catch (Exception exception)
            {
                // The FAQs are already saved at this point, so the error is logged and reported
                // with a specific refusal. The caller should not retry the save.
                Logger.Log(Level.Error, "The FAQs were saved, but the reload failed: " + exception.Message, exception);
                throw _refusals.Because(() => LocalizationResources.FaqGadget.SavedButReloadFailed);
            }
        }));

    /// <summary>
    /// For example, stored rows A (CanEdit true) and B (CanEdit false) give {B}.
    /// </summary>
    internal static HashSet<Guid> GetLockedFaqIds(IReadOnlyDictionary<Guid, FaqGadgetItem> rowsById) =>
        rowsById.Values.Where(row => !row.CanEdit).Select(row => row.Id).ToHashSet();

    internal static List<FaqGadgetItem> CreateItems(
        IReadOnlyList<FaqModel> faqs,
        IReadOnlyDictionary<Guid, FaqGadgetItem> rowsById) =>
        faqs.Select(faq =>
        {
            // An AI row with an empty id gets a fresh Guid, so every returned item can be told
            // apart. Null question or answer text becomes empty.
            var item = new FaqGadgetItem
            {
                Id = faq.Id == Guid.Empty ? Guid.NewGuid() : faq.Id,
                Question = faq.Question ?? string.Empty,
                Answer = faq.Answer ?? string.Empty
            };
            // Only ids that match a stored row inherit its status and edit flag. Unmatched rows
            // keep the item's default values.
            if (rowsById.TryGetValue(item.Id, out var row))
            {
                item.SourceType = row.SourceType;
                item.VersionStatus = row.VersionStatus;
                item.CanEdit = row.CanEdit;
            }
            return item;
        }).ToList();

    /// <summary>
    /// This gives the same rows Load would return, so a read-only list looks the same after any
    /// operation.
    /// </summary>
    private FaqGadgetData ReadOnlyAnswer(ResolvedFaqList list) =>
        CreateData(list, ReadRows(list).Select(row => row.ToItem()).ToList());

    private FaqGadgetData Load(string contextContentId, string propertyPath, string language)
    {
        var list = _targets.Resolve(contextContentId, propertyPath, language, requireWritable: false);
        var faqs = ReadRows(list).Select(row => row.ToItem()).ToList();
        return CreateData(list, faqs);
    }

    private List<FaqRow> ReadRows(ResolvedFaqList list) =>
        _rows.Read(list.PropertyData.Value, list.Converters, list.Language);

    private Dictionary<Guid, FaqGadgetItem> ReadRowsById(ResolvedFaqList list)
    {
        var byId = new Dictionary<Guid, FaqGadgetItem>();
        // Rows with an empty id are skipped. TryAdd keeps the first row when an id repeats, so
        // duplicates never throw.
        foreach (var row in ReadRows(list).Where(row => row.Faq.Id != Guid.Empty))
        {
            byId.TryAdd(row.Faq.Id, row.ToItem());
        }
        return byId;
    }

    /// <summary>
    /// A null Source means the resolver found no readable source text, so generation and rewriting
    /// are refused.
    /// </summary>
    private FaqGadgetSource RequireSource(ResolvedFaqList list) =>
        list.Source ?? throw _refusals.Because(() => LocalizationResources.FaqGadget.SourceContextRequired);

    /// <summary>
    /// A null list becomes an empty one. Every client row is marked Existing whatever its origin.
    /// </summary>
    private static List<FaqModel> ToModels(IEnumerable<Faq> faqs) =>
        (faqs ?? Array.Empty<Faq>()).Select(faq => new FaqModel
        {
            Id = faq.Id,
            Question = faq.Question ?? string.Empty,
            Answer = faq.Answer ?? string.Empty,
            Status = FaqStatus.Existing
        }).ToList();

    private static FaqGadgetData CreateData(ResolvedFaqList list, List<FaqGadgetItem> faqs) => new()
    {
        ContentLink = list.Target.ContentLink,
        Target = list.Target,
        Source = list.Source,
        IsWritable = list.IsWritable,
        Faqs = faqs
    };

    /// <summary>
    /// Only refusals are converted. Any other exception reaches the caller unchanged.
    /// </summary>
    private static FaqGadgetResponse Respond(Func<FaqGadgetData> operation)
    {
        try
        {
            return new FaqGadgetResponse { Data = operation() };
        }
        catch (FaqGadgetRefusedException refusal)
        {
            return Refused(refusal);
        }
    }

    private static async Task<FaqGadgetResponse> RespondAsync(Func<Task<FaqGadgetData>> operation)
    {
        try
        {
            return new FaqGadgetResponse { Data = await operation() };
        }
        catch (FaqGadgetRefusedException refusal)
        {
            return Refused(refusal);
        }
    }

    /// <summary>
    /// Data stays unset, and the refusal's message is passed through as the user-facing text.
    /// </summary>
    private static FaqGadgetResponse Refused(FaqGadgetRefusedException refusal) => new()
        {
            IsSuccess = false,
            Message = refusal.Message
        };
}

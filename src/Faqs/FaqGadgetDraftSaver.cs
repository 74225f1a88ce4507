/*
 * Writes an edited FAQ list into the draft of the content that owns it. Save checks that the owner
 * draft is writable and that the property can be resolved. It then reads the current rows and
 * refuses if they differ from the baseline the editor loaded. Next it matches the submitted FAQs
 * to those rows, marking each one New, ExistingModified or Existing, and hands them to the FAQ model
 * converters. The converters write the result through a writable clone, using three small adapters
 * for draft lookup, permission checks and the final repository save. Every failure leaves as a
 * FaqGadgetRefusedException carrying a localized message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqGadgetDraftSaver
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(FaqGadgetDraftSaver));
    private readonly FaqGadgetContentReader _content;
    private readonly FaqGadgetAccess _access;
    private readonly FaqGadgetRowReader _rowReader;
    private readonly FaqModelConverterRegistry _converterRegistry;
    private readonly IPropertyLoader _propertyLoader;
    private readonly IContentRepository _contentRepository;
    private readonly FaqGadgetRefusals _refusals;

    public FaqGadgetDraftSaver(
        FaqGadgetContentReader content,
        FaqGadgetAccess access,
        FaqGadgetRowReader rowReader,
        FaqModelConverterRegistry converterRegistry,
        IPropertyLoader propertyLoader,
        IContentRepository contentRepository,
        FaqGadgetRefusals refusals)
    {
        _content = content;
        _access = access;
        _rowReader = rowReader;
        _converterRegistry = converterRegistry;
        _propertyLoader = propertyLoader;
        _contentRepository = contentRepository;
        _refusals = refusals;
    }

    /// <summary>
    /// baselineFaqs must be the list the editor loaded, in the same order. A null baseline is
    /// always refused as a changed list.
    /// </summary>
    public void Save(ResolvedFaqList list, IEnumerable<Faq> faqs, IReadOnlyList<Faq> baselineFaqs)
    {
        var language = list.Language;
        var ownerDraft = _content.GetDraft(list.OwnerLink, language);
        if (ownerDraft is null || !_access.CanWrite(ownerDraft))
            throw _refusals.CannotBeEdited();

        // Nested content along the path is resolved in the list's language. A path that cannot be
        // found becomes a PropertyNotFound refusal with the path filled into the message.
        var property = FaqPropertyPath.Find(
            ownerDraft,
            list.PropertyPath,
            (value, index) => _content.GetNestedContent(value, index, language)) ?? throw PropertyNotFound(list);
        var converters = _converterRegistry.ResolveAll(property.PropertyInfo);
        if (converters.Count == 0)
            throw _refusals.Because(() => LocalizationResources.Faq.CannotResolveFaqModelConverter);

        try
        {
            // The stored property value is read back through the same converters that will later
            // write it, so rows and baseline are compared in the same model form.
            var rows = _rowReader.Read(property.PropertyData.Value, converters, language);
            if (baselineFaqs is null || !MatchesBaseline(rows.Select(row => row.Faq).ToList(), baselineFaqs))
                throw _refusals.Because(() => LocalizationResources.FaqGadget.ListChangedSinceLoad);

            var faqsToSave = MatchWithCurrentRows(faqs ?? [], rows);
            Write(list, ownerDraft, property, converters, faqsToSave);
        }
        catch (FaqGadgetRefusedException)
        {
            throw;
        }
        catch (UnauthorizedAccessException ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            throw _refusals.CannotBeEdited();
        }
        catch (FaqSharedBlockConflictException ex)
        {
            Logger.Log(Level.Error, ex.Message, ex);
            throw _refusals.Because(() => LocalizationResources.FaqGadget.SharedBlockConflict);
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Critical, ex.Message, ex);
            throw _refusals.Because(() => LocalizationResources.Faq.General.FailToSave);
        }
    }

    /// <summary>
    /// Compares rows by position, using ordinal text comparison. For example, current [A, B]
    /// against baseline [B, A] fails, and a case change in one answer also fails. Ids are compared
    /// only when the current row has a stable id, so a row with no content area item matches even
    /// if its id differs from the baseline's.
    /// </summary>
    internal static bool MatchesBaseline(IReadOnlyList<Faq> current, IReadOnlyList<Faq> baseline) =>
        current.Count == baseline.Count
        && current.Zip(baseline).All(pair =>
            string.Equals(pair.First.Question, pair.Second.Question, StringComparison.Ordinal)
            && string.Equals(pair.First.Answer, pair.Second.Answer, StringComparison.Ordinal)
            && (!HasStableId(pair.First) || pair.First.Id == pair.Second.Id));

    /// <summary>
    /// An id counts as stable only for a FaqModel that points at an existing content area item and
    /// has a non-empty Guid.
    /// </summary>
    private static bool HasStableId(Faq faq) => faq is FaqModel model && model.ExistingContentAreaItem is not null && faq.Id != Guid.Empty;

    /// <summary>
    /// Builds new FaqModel instances from the submitted FAQs and turns null questions or answers
    /// into empty strings. A locked row (CanEdit false) with a non-empty id that is missing from
    /// the submitted ids counts as a deletion, so the whole save is refused.
    /// </summary>
    private List<FaqModel> MatchWithCurrentRows(IEnumerable<Faq> faqs, IReadOnlyList<FaqRow> currentRows)
    {
        var models = faqs.Select(faq => new FaqModel { Id = faq.Id, Question = faq.Question ?? string.Empty, Answer = faq.Answer ?? string.Empty }).ToList();
        var idsToSave = models.Select(faq => faq.Id).ToHashSet();
        if (currentRows.Any(row => !row.CanEdit && row.Faq.Id != Guid.Empty && !idsToSave.Contains(row.Faq.Id)))
            throw _refusals.CannotBeEdited();

        foreach (var faq in models)
        {
            // An empty id, or an id not found among the current rows, makes the item New. For
            // example, an item with id X, when no row has id X, is saved as a new entry.
            var row = faq.Id == Guid.Empty ? null : currentRows.FirstOrDefault(row => row.Faq.Id == faq.Id);
            if (row is null)
            {
                faq.Status = FaqStatus.New;
                continue;
            }

            var changed = !string.Equals(faq.Question, row.Faq.Question, StringComparison.Ordinal)
                || !string.Equals(faq.Answer, row.Faq.Answer, StringComparison.Ordinal);
            // Unchanged locked rows pass through as Existing. Only a real text change to a
            // locked row is refused.
            if (changed && !row.CanEdit)
                throw _refusals.CannotBeEdited();

            faq.Status = changed ? FaqStatus.ExistingModified : FaqStatus.Existing;
            // Copying the row's converter and content area item lets the converter update the
            // existing item instead of creating another one.
            faq.ModelConverter = row.Faq.ModelConverter;
            faq.ExistingContentAreaItem = row.Faq.ExistingContentAreaItem;
        }

        return models;
    }

    private void Write(
        ResolvedFaqList list,
        IContent draft,
        FaqPropertyLocation property,
        IReadOnlyList<IFaqModelConverter> converters,
        List<FaqModel> faqsToSave)
    {
        // The loaded draft is read-only, so the change is made on a writable clone. Content that
        // is not ContentData, or that cannot be cloned, throws here.
        if (draft is not ContentData ownerData || ownerData.CreateWritableClone() is not ContentData writableData)
            throw new InvalidOperationException($"Content {draft.ContentLink} cannot be cloned for writing.");

        // The property is looked up again on the clone, because the value assigned during Commit
        // has to land on the instance that gets saved.
        var writableProperty = _propertyLoader.GetPropertyData(writableData, property.Path) ?? throw PropertyNotFound(list);
        // The property type comes from the clone's PropertyData when it has one, otherwise from
        // the reflected PropertyInfo. The language is passed only when the draft implements
        // ILocalizable.
        converters.ConvertFromModelsAsDraft(
            _contentRepository,
            writableData is IContent content ? content.ContentLink : draft.ContentLink,
            faqsToSave,
            writableProperty.PropertyValueType ?? property.PropertyInfo.PropertyType,
            writableProperty.Value,
            new DraftSource(_content, list.Language),
            new WritePermission(_access),
            new DraftSave(_contentRepository, writableData, writableProperty),
            (draft as ILocalizable)?.Language);
    }

    private FaqGadgetRefusedException PropertyNotFound(ResolvedFaqList list) =>
        _refusals.Because(() => LocalizationResources.Property.PropertyNotFound, list.PropertyPath);

    /// <summary>
    /// Fixes the list's language so that converters can fetch drafts of shared content by link
    /// alone.
    /// </summary>
    private sealed class DraftSource : IFaqSharedDraftSource
    {
        private readonly FaqGadgetContentReader _content;
        private readonly string _language;

        public DraftSource(FaqGadgetContentReader content, string language)
        {
            _content = content;
            _language = language;
        }

        public IContent GetDraft(ContentReference link) => _content.GetDraft(link, _language);
    }

    /// <summary>
    /// Lets converters check edit and create rights through the same FaqGadgetAccess rules that
    /// Save applies to the owner.
    /// </summary>
    private sealed class WritePermission : IFaqEditPermission
    {
        private readonly FaqGadgetAccess _access;

        public WritePermission(FaqGadgetAccess access) => _access = access;

        public bool CanEdit(IContent content) => _access.CanWrite(content);

        public bool CanCreateIn(IContent parent) => _access.CanCreateIn(parent);
    }

    private sealed class DraftSave : IFaqCommit
    {
        private readonly IContentRepository _contentRepository;
        private readonly ContentData _writableDraft;
        private readonly PropertyData _writableProperty;

        public DraftSave(IContentRepository contentRepository, ContentData writableDraft, PropertyData writableProperty)
        {
            _contentRepository = contentRepository;
            _writableDraft = writableDraft;
            _writableProperty = writableProperty;
        }

        /// <summary>
        /// Sets the value on the clone's property, then saves it with Edit access.
        /// ForceCurrentVersion writes into the current version rather than creating a new one, and
        /// SkipValidation bypasses content validation for this save.
        /// </summary>
        public void Commit(object value)
        {
            _writableProperty.Value = value;
            _contentRepository.Save((IContent)_writableDraft, SaveAction.Save | SaveAction.ForceCurrentVersion | SaveAction.SkipValidation | SaveAction.DelayedPublish, AccessLevel.Edit);
        }
    }
}

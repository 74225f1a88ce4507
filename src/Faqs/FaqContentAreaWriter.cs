/*
 * Turns FAQ models into the items of a content area in two phases. The first phase reads the
 * current area, builds one row per model and plans a deferred write for each row, running rights
 * checks and shared-block conflict checks before anything is saved. The second phase runs inside
 * the undo guard: it executes the writes in row order, builds the new area and hands it to the
 * optional commit. Saves of shared blocks register undo actions in _undo. The undo log belongs to
 * the instance and keeps its entries across calls to Save; the shared-block map starts empty in
 * each call.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Logging;
using EPiServer.Security;
using EPiServer.ServiceLocation;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqContentAreaWriter
{
    private FaqContentAreaSaveOptions _options;
    private readonly FaqUndoLog _undo;
    /// <summary>
    /// Keyed by block ID and provider name, so every row pointing at the same shared block shares
    /// one update and one save.
    /// </summary>
    private readonly Dictionary<string, SharedBlockUpdate> _sharedBlockUpdates;
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(FaqContentAreaWriter));

    public FaqContentAreaWriter(FaqContentAreaSaveOptions options)
    {
        _options = options;
        _undo = new FaqUndoLog();
        _sharedBlockUpdates = [];
    }

    private IContentRepository Repository => _options.ContentRepository;

    public ContentArea Save(
        IReadOnlyList<IFaqModelConverter> converters,
        IEnumerable<FaqModel> models,
        ContentArea currentArea,
        IFaqCommit commit = null)
    {
        _sharedBlockUpdates.Clear();

        // Current items are read first because CreateRow borrows their converters and matches
        // models against their identities.
        List<CurrentItem> currentItems = ReadCurrentItems(currentArea, converters);
        var rows = models
            .Select(model => CreateRow(model, converters, currentItems, currentArea != null))
            .ToList();

        // Planning runs outside the guard, so conflicts and permission failures throw before any
        // save and leave nothing to undo.
        List<Func<ContentAreaItem>> writes = rows
            .Select(Plan)
            .ToList();

        return _undo.Guard(() =>
        {
            var savedItems = writes
                .Select(write => write())
                .ToList();

            // With no current area the saved items keep model order; otherwise the layout receives
            // the existing slots and the rows, each row paired with its saved item by position.
            var area = currentArea == null
                ? CreateArea(savedItems)
                : CreateArea(Arrange(currentItems, rows, savedItems));

            // Commit runs inside the guarded block, after every write has produced its item.
            commit?.Commit(area);

            return area;
        });
    }

    /// <summary>
    /// Tries strategies in a fixed order: keep an unchanged existing item, update an inline item in
    /// place, update a shared block, create an inline item, link an already saved block, or create
    /// a new shared block. Only the shared-block paths defer real saving; the others capture an
    /// item that is already built.
    /// </summary>
    internal Func<ContentAreaItem> Plan(FaqContentAreaRow row)
    {
        ContentAreaItem existingItem = row.ExistingItem;
        if (existingItem != null)
        {
            if (_options.KeepUnchangedItems && !row.IsModified)
            {
                return () => existingItem;
            }

            if (FaqInlineBlocks.TryUpdateItem(existingItem, row, out ContentAreaItem updatedInlineItem))
            {
                return () => updatedInlineItem;
            }

            if (existingItem.IsShared())
            {
                return PlanSharedBlockUpdate(existingItem, row);
            }
        }

        if (FaqInlineBlocks.IsEnabled() && FaqInlineBlocks.TryCreateItem(row, out ContentAreaItem newInlineItem))
        {
            return () => newInlineItem;
        }

        if (row.Faq is not IContent block)
        {
            throw new InvalidOperationException($"FAQ type {row.Faq.GetType()} cannot be added to a ContentArea.");
        }

        ContentReference savedLink = block.ContentLink;
        // An ID of zero or less means the block has never been saved, so a new shared block is
        // planned.
        if (savedLink == null || savedLink.ID <= 0)
        {
            return PlanNewSharedBlock(block);
        }

        return () => new ContentAreaItem { ContentLink = savedLink };
    }

    /// <summary>
    /// An item counts as managed only when it yields an FAQ and some converter accepts that FAQ's
    /// type. Unmanaged items get an empty FaqId, so they are never matched by id.
    /// </summary>
    private static List<CurrentItem> ReadCurrentItems(
        ContentArea area,
        IReadOnlyList<IFaqModelConverter> converters)
        => (area?.Items ?? [])
            .Select(item => new { item, faq = item.GetFaqFromContentAreaItem() })
            .Select(x => new CurrentItem(
                x.item,
                x.faq,
                x.faq != null && FindConverter(converters, x.faq) != null))
            .ToList();

    private static IFaqModelConverter FindConverter(
        IReadOnlyList<IFaqModelConverter> converters,
        IFaq faq)
        => converters.FirstOrDefault(converter => converter.FaqType.IsInstanceOfType(faq));

    private FaqContentAreaRow CreateRow(
        FaqModel model,
        IReadOnlyList<IFaqModelConverter> converters,
        IReadOnlyList<CurrentItem> currentItems,
        bool hasCurrentArea)
    {
        // The converter comes from the model itself, then from the current item with the same id.
        // When neither is found, only unchanged (Existing) models may fall back to the first converter, and
        // an empty list throws at that index.
        IFaqModelConverter converter = model.ModelConverter;

        if (converter == null)
        {
            CurrentItem currentItem = currentItems.FirstOrDefault(x =>
                x.FaqId != Guid.Empty && x.FaqId == model.Id);

            if (currentItem != null)
            {
                converter = FindConverter(converters, currentItem.Faq);
            }
        }

        if (converter == null)
        {
            if (model.Status != FaqStatus.Existing)
            {
                throw new InvalidOperationException($"No FAQ model converter was resolved for FAQ {model.Id}.");
            }

            converter = converters[0];
        }

        // A single model is converted, and the first result is taken; empty output throws from
        // First.
        object faq = ((System.Collections.IEnumerable)converter.ConvertFromModels(Repository, _options.OwnerLink, [model])).Cast<object>().First();
        // An explicit ExistingContentAreaItem wins over an identity match. Without a current area
        // no row has an existing item, so every row is placed as new.
        ContentAreaItem existingItem = hasCurrentArea
            ? model.ExistingContentAreaItem ?? FindItemOf(faq, converter.FaqType, currentItems)
            : null;

        return new FaqContentAreaRow(model, faq, converter, existingItem);
    }

    private static ContentAreaItem FindItemOf(
        object faq,
        Type faqType,
        IReadOnlyList<CurrentItem> currentItems)
    {
        // FAQs without an identity can't be matched to current items.
        if (faq is not IFaq typedFaq || IFaq.GetFaqIdentity(typedFaq) == Guid.Empty)
        {
            return null;
        }

        Guid identity = IFaq.GetFaqIdentity(typedFaq);

        // Identity alone is not enough: the current FAQ must also be an instance of the
        // converter's type.
        return currentItems.FirstOrDefault(x =>
            x.Faq != null
            && IFaq.GetFaqIdentity(x.Faq) == identity
            && faqType.IsInstanceOfType(x.Faq))?.Item;
    }

    /// <summary>
    /// Zip pairs rows and saved items by index, which relies on the writes having been built from
    /// rows one to one and in the same order.
    /// </summary>
    private static List<ContentAreaItem> Arrange(
        IReadOnlyList<CurrentItem> currentItems,
        IReadOnlyList<FaqContentAreaRow> rows,
        IReadOnlyList<ContentAreaItem> savedItems)
        => FaqContentAreaLayout.Arrange(
            currentItems.Select(x => new FaqContentAreaLayout.Slot(x.Item, x.IsManagedFaq, x.FaqId)).ToList(),
            rows.Zip(
                    savedItems,
                    (row, item) => new FaqContentAreaLayout.Row(
                        row.Model.Id,
                        row.Model.Status == FaqStatus.New,
                        item))
                .ToList());

    private static ContentArea CreateArea(IEnumerable<ContentAreaItem> items)
    {
        var area = new ContentArea();

        foreach (ContentAreaItem item in items)
        {
            area.Items.Add(item);
        }

        return area;
    }

    private Func<ContentAreaItem> PlanSharedBlockUpdate(ContentAreaItem existingItem, FaqContentAreaRow row)
    {
        ContentReference blockLink = existingItem.ContentLink;
        // The version is left out of the key, so two rows pointing at different versions of one
        // block share an entry.
        string key = blockLink.ID + ":" + blockLink.ProviderName;
        SharedBlockUpdate update = LoadSharedBlock(blockLink, row);

        if (!_sharedBlockUpdates.TryGetValue(key, out SharedBlockUpdate previousUpdate))
        {
            _sharedBlockUpdates[key] = update;
        }
        else
        {
            // Two modified rows with different text conflict. Otherwise a modified row replaces an
            // unmodified one, and among rows that are equal in this respect the later one wins.
            // Example: unmodified row A comes first and modified row B second, so B is kept; in
            // the reverse order B also stays.
            if (row.IsModified
                && previousUpdate.Row.IsModified
                && !row.HasSameTextAs(previousUpdate.Row))
            {
                throw new FaqSharedBlockConflictException(
                    $"Shared FAQ block {blockLink} is edited in more than one row with different text.");
            }

            if (row.IsModified || !previousUpdate.Row.IsModified)
            {
                _sharedBlockUpdates[key] = update;
            }
        }

        // Each deferred write reads the entry at run time, so all rows of a block save the winning
        // update once and later rows reuse its SavedLink.
        return () =>
        {
            SharedBlockUpdate current = _sharedBlockUpdates[key];
            current.SavedLink ??= SaveSharedBlock(current);

            var item = new ContentAreaItem
            {
                ContentLink = current.SavedLink.ToReferenceWithoutVersion()
            };

            // Carries the original item's settings over to the new item.
            existingItem.CopySettingsTo(item);
            return item;
        };
    }

    private SharedBlockUpdate LoadSharedBlock(ContentReference blockLink, FaqContentAreaRow row)
    {
        // When a draft source is set, its draft is edited instead of the repository's version.
        IContent content = _options.DraftSource == null
            ? Repository.Get<IContent>(blockLink)
            : _options.DraftSource.GetDraft(blockLink);

        // The original is kept so an undo can save it back; the writable clone receives the
        // changes.
        if (content is not ContentData original
            || original.CreateWritableClone() is not IContent writable)
        {
            throw new InvalidOperationException($"FAQ content {blockLink} cannot be updated.");
        }

        EnsureCanEdit(content);
        return new SharedBlockUpdate(content, original, writable, row);
    }

    private ContentReference SaveSharedBlock(SharedBlockUpdate update)
    {
        // When the row cannot apply itself, the public writable content properties of the
        // converted FAQ are copied instead.
        if (!update.Row.TryApplyTo(update.Writable))
        {
            FaqBlockPropertyCopier.CopyPublicWritableProperties(
                update.Row.Faq,
                update.Writable,
                FaqBlockPropertyCopier.GetContentPropertyNames());
        }

        // AccessLevel.NoAccess skips the repository's own access check; rights were enforced
        // earlier through EnsureCanEdit.
        ContentReference savedLink = Repository.Save(update.Writable, _options.SaveAction, AccessLevel.NoAccess);
        _undo.Add($"restore shared block {update.Current.ContentLink} (saved as {savedLink})", () =>
        {
            UndoSharedBlockSave(update, savedLink);
        });
        return savedLink;
    }

    private void UndoSharedBlockSave(SharedBlockUpdate update, ContentReference savedLink)
    {
        ContentReference blockLink = update.Current.ContentLink;
        // Published saves are not reverted, only logged.
        if (_options.SaveAction.HasFlag(SaveAction.Publish))
        {
            Logger.Log(Level.Error, $"Shared FAQ block {blockLink} was published and could not be rolled back.");
            return;
        }

        if (ContentReference.IsNullOrEmpty(savedLink))
        {
            return;
        }

        // A save that produced a different work version is undone by deleting that version.
        // Otherwise the loaded version was overwritten, so a fresh clone of the original is saved
        // over it.
        if (savedLink.WorkID > 0 && savedLink.WorkID != blockLink.WorkID)
        {
            ServiceLocator.Current
                .GetInstance<IContentVersionRepository>()
                .Delete(savedLink);
        }
        else if (update.Original.CreateWritableClone() is IContent restored)
        {
            Repository.Save(restored, _options.SaveAction, AccessLevel.NoAccess);
        }
    }

    /// <summary>
    /// All checks run at plan time: an owner link is required, the owner must be editable, and an
    /// already resolved folder is checked too.
    /// </summary>
    private Func<ContentAreaItem> PlanNewSharedBlock(IContent block)
    {
        ContentReference ownerLink = _options.OwnerLink;
        if (!HasValue(ownerLink))
        {
            throw new InvalidOperationException(
                $"Cannot create an asset folder for FAQ type {block.GetType()} without a parent content link.");
        }

        if (_options.EditPermission != null)
        {
            EnsureCanEdit(Repository.Get<IContent>(ownerLink));
        }

        (IFaqBlockContentFolderResolver resolver, ContentReference folderLink) = FindSharedFolder(ownerLink);
        if (HasValue(folderLink))
        {
            EnsureCanEditFolder(ownerLink, folderLink);
        }

        return () =>
        {
            ContentReference savedLink = SaveNewSharedBlock(block, ownerLink, resolver, folderLink);

            return new ContentAreaItem { ContentLink = savedLink.ToReferenceWithoutVersion() };
        };
    }

    /// <summary>
    /// Resolvers are asked in ascending Priority, and the first existing folder wins. When none
    /// finds one, both values are null, so the later save skips CreateFolder and falls back to the
    /// owner's asset folder.
    /// </summary>
    private static (IFaqBlockContentFolderResolver Resolver, ContentReference FolderLink) FindSharedFolder(
        ContentReference ownerLink)
    {
        foreach (IFaqBlockContentFolderResolver resolver in ServiceLocator.Current
                     .GetAllInstances<IFaqBlockContentFolderResolver>()
                     .OrderBy(x => x.Priority))
        {
            if (resolver.TryResolveExisting(ownerLink, out ContentReference folderLink))
            {
                return (resolver, folderLink);
            }
        }

        return (null, null);
    }

    private ContentReference SaveNewSharedBlock(
        IContent block,
        ContentReference ownerLink,
        IFaqBlockContentFolderResolver resolver,
        ContentReference folderLink)
    {
        // Folder fallback order: the resolver creates one, then the content asset helper gets or
        // creates the owner's asset folder.
        if (!HasValue(folderLink))
        {
            if (resolver != null)
            {
                folderLink = resolver.CreateFolder(ownerLink);
                if (HasValue(folderLink))
                {
                    // A folder created here is checked just like one that was found.
                    EnsureCanEditFolder(ownerLink, folderLink);
                }
            }

            if (!HasValue(folderLink))
            {
                folderLink = ServiceLocator.Current
                    .GetInstance<ContentAssetHelper>()
                    .GetOrCreateAssetFolder(ownerLink)
                    ?.ContentLink;
            }
        }

        if (!HasValue(folderLink))
        {
            throw new InvalidOperationException($"Cannot create an asset folder for parent content {ownerLink}.");
        }

        block.ParentLink = folderLink;

        if (string.IsNullOrWhiteSpace(block.Name))
        {
            block.Name = "FAQ";
        }

        // The language is set as both language and master language, so the new block starts in
        // that language.
        if (_options.Language != null && block is ILocalizable localizable)
        {
            localizable.Language = _options.Language;
            localizable.MasterLanguage = _options.Language;
        }

        ContentReference savedLink = Repository.Save(block, _options.SaveAction, AccessLevel.NoAccess);
        _undo.Add($"delete created block {savedLink}", () =>
        {
            // Deletes the whole block rather than a version, with force set to true.
            Repository.Delete(savedLink.ToReferenceWithoutVersion(), true, AccessLevel.NoAccess);
        });
        return savedLink;
    }

    private static bool HasValue([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] ContentReference link)
        => !ContentReference.IsNullOrEmpty(link);

    /// <summary>
    /// Without an EditPermission every rights check passes.
    /// </summary>
    private void EnsureCanEdit(IContent content)
    {
        if (_options.EditPermission != null && !_options.EditPermission.CanEdit(content))
        {
            throw new UnauthorizedAccessException($"Edit access is required to save FAQ content {content.ContentLink}.");
        }
    }

    private void EnsureCanEditFolder(ContentReference ownerLink, ContentReference folderLink)
    {
        if (_options.EditPermission == null)
        {
            return;
        }

        IContent folder = Repository.Get<IContent>(folderLink);
        // The owner's own asset folder is exempt; any other folder needs edit and create rights.
        bool existingOwnedFolder = folder is ContentAssetFolder assetFolder
            && assetFolder.ContentOwnerID == Repository.Get<IContent>(ownerLink).ContentGuid;

        if (!existingOwnedFolder)
        {
            EnsureCanEdit(folder);
            if (!_options.EditPermission.CanCreateIn(folder))
            {
                throw new UnauthorizedAccessException($"Create access is required to add FAQ content to folder {folder.ContentLink}.");
            }
        }
    }

    /// <summary>
    /// FaqId is empty for unmanaged items, which keeps them out of identity matching.
    /// </summary>
    private sealed record CurrentItem(ContentAreaItem Item, IFaq Faq, bool IsManagedFaq)
    {
        public Guid FaqId => IsManagedFaq ? IFaq.GetFaqIdentity(Faq) : Guid.Empty;
    }

    /// <summary>
    /// Current supplies the block link for the undo message and undo, Original is used for
    /// restoring, and Writable is what gets saved. SavedLink is set by the first write that runs,
    /// so the block is saved only once.
    /// </summary>
    private sealed class SharedBlockUpdate(
        IContent current,
        ContentData original,
        IContent writable,
        FaqContentAreaRow row)
    {
        public IContent Current { get; } = current;

        public ContentData Original { get; } = original;

        public IContent Writable { get; } = writable;

        public FaqContentAreaRow Row { get; } = row;

        public ContentReference SavedLink { get; set; }
    }
}

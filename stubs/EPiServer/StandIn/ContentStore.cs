// Part of the CMS stand-in (EPiServer.* is not served here): the content database, held in memory.
using System.Globalization;
using System.Security.Principal;
using EPiServer.Core;
using EPiServer.Core.Internal;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Globalization;
using EPiServer.Security;
using EPiServer.Web;

namespace EPiServer.StandIn;

/// <summary>
/// Content items with their versions per language, loaded from the content file at start
/// (<see cref="ContentFileLoader"/>); Save and Delete change them in memory. Loading hands out
/// copies, so a caller changes stored content only through <see cref="Save"/>.
/// </summary>
public class ContentStore(ContentTypeRegistry contentTypes, IPrincipalAccessor principalAccessor, IContentAccessEvaluator accessEvaluator)
    : IContentRepository, IContentVersionRepository, IContentCacheVersion, IContentModelUsage
{
    private readonly object _gate = new();
    private readonly Dictionary<int, ContentRecord> _items = [];
    private int _lastWorkId;
    private long _version;

    public List<LanguageBranch> Languages { get; } = [];

    public List<SiteDefinition> Sites { get; } = [];

    public SystemDefinition SystemDefinition { get; } = new();

    public long Version => Interlocked.Read(ref _version);

    private string DefaultLanguage => Languages.FirstOrDefault()?.LanguageID ?? "en";

    // ---- loading ----

    public T Get<T>(ContentReference contentLink) where T : IContentData => Get<T>(contentLink, null!);

    public T Get<T>(ContentReference contentLink, LanguageSelector selector) where T : IContentData
        => Load<T>(contentLink, selector) ?? throw new ContentNotFoundException(contentLink);

    public T Get<T>(Guid contentGuid, LanguageSelector selector) where T : IContentData
    {
        int? id;
        lock (_gate) id = _items.Values.FirstOrDefault(r => r.Guid == contentGuid)?.Id;
        return id is int found ? Get<T>(new ContentReference(found), selector) : throw new ContentNotFoundException(contentGuid);
    }

    public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContentData
        => TryGet(contentLink, (LanguageSelector)null!, out content);

    public bool TryGet<T>(ContentReference contentLink, LanguageSelector selector, out T content) where T : IContentData
    {
        content = Load<T>(contentLink, selector)!;
        return content != null;
    }

    public bool TryGet<T>(ContentReference contentLink, LoaderOptions options, out T content) where T : IContentData
    {
        var option = options?.FirstOrDefault();
        var selector = option == null ? null
            : option.Language == null ? LanguageSelector.AutoDetect(option.FallbackToMaster)
            : option.FallbackToMaster ? LanguageSelector.Fallback(option.Language.Name, true) : new LanguageSelector(option.Language.Name);
        return TryGet(contentLink, selector!, out content);
    }

    public bool TryGet<T>(ContentReference contentLink, CultureInfo language, out T content) where T : IContentData
        => TryGet(contentLink, Selector(language), out content);

    public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContentData
    {
        List<int> ids;
        lock (_gate) ids = _items.Values.Where(r => r.ParentId == (contentLink?.ID ?? 0) && !r.Deleted).Select(r => r.Id).ToList();
        return ids.Select(id => Load<IContentData>(new ContentReference(id), null)).OfType<T>().ToList();
    }

    public IEnumerable<ContentReference> GetDescendents(ContentReference contentLink)
    {
        var result = new List<ContentReference>();
        lock (_gate)
        {
            var queue = new Queue<int>([contentLink?.ID ?? 0]);
            while (queue.Count > 0)
            {
                var parent = queue.Dequeue();
                foreach (var child in _items.Values.Where(r => r.ParentId == parent && r.Id != parent && !r.Deleted).OrderBy(r => r.Id))
                {
                    result.Add(new ContentReference(child.Id));
                    queue.Enqueue(child.Id);
                }
            }
        }
        return result;
    }

    public IEnumerable<IContent> GetItems(IEnumerable<ContentReference> contentLinks, LanguageSelector selector)
        => contentLinks.Select(link => Load<IContent>(link, selector)).Where(c => c != null).ToList()!;

    private static LanguageSelector Selector(CultureInfo language)
        => language == null || Equals(language, CultureInfo.InvariantCulture) ? null! : new LanguageSelector(language.Name);

    private T? Load<T>(ContentReference contentLink, LanguageSelector? selector) where T : IContentData
    {
        if (ContentReference.IsNullOrEmpty(contentLink)) return default;
        lock (_gate)
        {
            if (!_items.TryGetValue(contentLink.ID, out var record)) return default;
            VersionRecord? version;
            if (contentLink.WorkID != 0)
            {
                version = record.Versions.FirstOrDefault(v => v.WorkId == contentLink.WorkID);
            }
            else
            {
                var language = ResolveLanguage(record, selector);
                version = language == null ? null : record.Published(language) ?? record.CommonDraft(language);
            }
            return version?.Content is T ? (T)(object)Copy(record, version, contentLink.WorkID != 0 || version.Status != VersionStatus.Published) : default;
        }
    }

    private string? ResolveLanguage(ContentRecord record, LanguageSelector? selector)
    {
        if (selector == null) return Preferred(record);
        if (selector.IsMasterLanguage) return record.MasterLanguage;
        var wanted = string.IsNullOrEmpty(selector.LanguageBranch) ? ContentLanguage.PreferredCulture.Name : selector.LanguageBranch;
        var match = record.Languages.FirstOrDefault(l => string.Equals(l, wanted, StringComparison.OrdinalIgnoreCase))
            ?? record.Languages.FirstOrDefault(l => wanted.StartsWith(l + "-", StringComparison.OrdinalIgnoreCase));
        return match ?? (selector.FallbackToMaster || string.IsNullOrEmpty(selector.LanguageBranch) ? record.MasterLanguage : null);
    }

    /// <summary>No language given: the request's language when the item has it, else the master.</summary>
    private static string Preferred(ContentRecord record)
    {
        var culture = ContentLanguage.PreferredCulture;
        return record.Languages.FirstOrDefault(l => string.Equals(l, culture.Name, StringComparison.OrdinalIgnoreCase))
            ?? record.Languages.FirstOrDefault(l => string.Equals(l, culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase))
            ?? record.MasterLanguage;
    }

    private ContentData Copy(ContentRecord record, VersionRecord version, bool withWorkId)
    {
        var copy = (ContentData)version.Content.CreateWritableClone();
        var state = copy.State;
        state.ContentLink = withWorkId ? new ContentReference(record.Id, version.WorkId) : new ContentReference(record.Id);
        state.ParentLink = record.ParentId == 0 ? ContentReference.EmptyReference : new ContentReference(record.ParentId);
        state.ContentGuid = record.Guid;
        state.ContentTypeID = record.ContentType.ID;
        state.Language = CultureInfo.GetCultureInfo(version.Language);
        state.MasterLanguage = CultureInfo.GetCultureInfo(record.MasterLanguage);
        state.ExistingLanguages = record.Languages.Select(CultureInfo.GetCultureInfo).ToList();
        state.Status = version.Status;
        state.Saved = version.Saved;
        state.IsDeleted = record.Deleted;
        return copy;
    }

    // ---- saving ----

    public ContentReference Save(IContent content, SaveAction action, AccessLevel access)
    {
        ArgumentNullException.ThrowIfNull(content);
        if (content is not ContentData data) throw new ArgumentException("Only content classes can be saved.", nameof(content));
        EnsureAccess(content, access == AccessLevel.NoAccess ? AccessLevel.NoAccess : (action & SaveAction.ActionMask) == SaveAction.Publish ? AccessLevel.Publish : AccessLevel.Edit);

        lock (_gate)
        {
            var record = ContentReference.IsNullOrEmpty(content.ContentLink) ? null : _items.GetValueOrDefault(content.ContentLink.ID);
            if (record == null)
            {
                var contentType = contentTypes.Load(content.ContentTypeID) is { } byId && byId.ModelType.IsInstanceOfType(content) ? byId
                    : contentTypes.Load(content.GetOriginalType()) ?? throw new EPiServerException($"No content type for {content.GetOriginalType()}.");
                // New IDs are one above the highest stored ID. After a forced delete of the
                // highest item, that ID is handed out again, which the CMS database does not do.
                var id = ContentReference.IsNullOrEmpty(content.ContentLink) ? _items.Keys.DefaultIfEmpty(0).Max() + 1 : content.ContentLink.ID;
                var language = Language(content) ?? DefaultLanguage;
                record = new ContentRecord(id, content.ContentGuid == Guid.Empty ? Guid.NewGuid() : content.ContentGuid, contentType, language);
                _items[id] = record;
            }
            record.ParentId = ContentReference.IsNullOrEmpty(content.ParentLink) ? record.ParentId : content.ParentLink.ID;
            var versionLanguage = Language(content) ?? record.MasterLanguage;
            if (!record.Languages.Contains(versionLanguage)) record.Languages.Add(versionLanguage);

            var status = StatusOf(action, content);
            var kind = action & SaveAction.ActionMask;
            VersionRecord? target = null;
            if ((action & SaveAction.ForceNewVersion) == 0)
            {
                var given = content.ContentLink?.WorkID is > 0 and var workId ? record.Versions.FirstOrDefault(v => v.WorkId == workId) : null;
                var draft = given ?? record.CommonDraft(versionLanguage);
                // The current version is overwritten when asked, or when it is a draft that isn't published.
                if ((action & SaveAction.ForceCurrentVersion) != 0 || draft != null && draft.Status is not (VersionStatus.Published or VersionStatus.PreviouslyPublished))
                    target = draft?.Language == versionLanguage ? draft : null;
                // A draft never overwrites the live (or an earlier live) version: it becomes a new version.
                if (target?.Status is VersionStatus.Published or VersionStatus.PreviouslyPublished && status != VersionStatus.Published
                    && !(kind == SaveAction.None && (action & SaveAction.ForceCurrentVersion) != 0))
                    target = null;
            }
            if (target == null)
            {
                target = new VersionRecord { WorkId = ++_lastWorkId, Language = versionLanguage };
                record.Versions.Add(target);
            }
            if (status == VersionStatus.Published)
            {
                foreach (var previous in record.Versions.Where(v => v != target && v.Language == versionLanguage && v.Status == VersionStatus.Published))
                    previous.Status = VersionStatus.PreviouslyPublished;
            }
            var stored = (ContentData)data.CreateWritableClone();
            if (kind == SaveAction.None && (action & SaveAction.ForceCurrentVersion) != 0 && target.Content != null) status = target.Status;
            target.Content = stored;
            target.Status = status;
            target.Saved = DateTime.UtcNow;
            target.SavedBy = principalAccessor.Principal?.Identity?.Name;
            if (!string.IsNullOrEmpty(content.Name)) record.Name = content.Name;
            stored.State.Name = string.IsNullOrEmpty(content.Name) ? record.Name : content.Name;
            if (status == VersionStatus.Published && stored is IVersionable versionable && versionable.StartPublish == null) versionable.StartPublish = target.Saved;
            Interlocked.Increment(ref _version);
            return new ContentReference(record.Id, target.WorkId);
        }
    }

    private static string? Language(IContent content)
        => content is ILocalizable { Language: { } culture } && !Equals(culture, CultureInfo.InvariantCulture) ? culture.Name : null;

    private static VersionStatus StatusOf(SaveAction action, IContent content)
    {
        var status = (action & SaveAction.ActionMask) switch
        {
            SaveAction.Publish => VersionStatus.Published,
            SaveAction.CheckIn => VersionStatus.CheckedIn,
            SaveAction.Schedule => VersionStatus.DelayedPublish,
            SaveAction.RequestApproval => VersionStatus.AwaitingApproval,
            SaveAction.Reject => VersionStatus.Rejected,
            SaveAction.Save or SaveAction.CheckOut => VersionStatus.CheckedOut,
            _ => content is IVersionable { Status: not VersionStatus.NotCreated } v ? v.Status : VersionStatus.CheckedOut,
        };
        // A delayed publish waits for a start date in the future; without one it publishes now.
        return status == VersionStatus.Published && (action & SaveAction.DelayedPublish) != 0
            && content is IVersionable { StartPublish: { } start } && start > DateTime.UtcNow
            ? VersionStatus.DelayedPublish
            : status;
    }

    private void EnsureAccess(IContent content, AccessLevel access)
    {
        if (access != AccessLevel.NoAccess && !accessEvaluator.HasAccess(content, principalAccessor.Principal, access))
            throw new AccessDeniedException($"{principalAccessor.Principal?.Identity?.Name ?? "Anonymous"} may not {access} content {content.ContentLink}.");
    }

    /// <summary>
    /// Unlike the CMS, where forceDelete lets content be deleted even while other content
    /// references it, here references are never checked. forceDelete drops the item and its
    /// descendants from memory. Without it they are only flagged, so GetChildren and GetDescendents
    /// skip them while Get still loads them with IsDeleted set.
    /// </summary>
    public void Delete(ContentReference contentLink, bool forceDelete, AccessLevel access)
    {
        if (Load<IContent>(contentLink, null) is { } content) EnsureAccess(content, access == AccessLevel.NoAccess ? access : AccessLevel.Delete);
        var ids = GetDescendents(contentLink).Select(l => l.ID).Append(contentLink.ID).ToList();
        lock (_gate)
        {
            foreach (var id in ids)
            {
                if (forceDelete) _items.Remove(id);
                else if (_items.TryGetValue(id, out var record)) record.Deleted = true;
            }
            Interlocked.Increment(ref _version);
        }
    }

    // ---- references ----

    public IEnumerable<ReferenceInformation> GetReferencesToContent(ContentReference contentLink, bool excludeDeleted)
    {
        // Unlike the CMS, which answers from its stored link index, this scans every other item's
        // common draft per language on each call. It matches ContentReference IDs without a
        // provider, content area items, inline and nested blocks up to depth 8, and HTML or Url
        // values containing the item's /link/{guid} form.
        var result = new List<ReferenceInformation>();
        lock (_gate)
        {
            if (!_items.TryGetValue(contentLink.ID, out var target)) return result;
            var permanentLink = $"/link/{target.Guid:N}";
            foreach (var owner in _items.Values.Where(r => r.Id != target.Id && !(excludeDeleted && r.Deleted)))
            {
                foreach (var language in owner.Languages)
                {
                    var version = owner.CommonDraft(language);
                    if (version?.Content != null && References(version.Content, target.Id, permanentLink, 0))
                    {
                        result.Add(new ReferenceInformation
                        {
                            OwnerID = new ContentReference(owner.Id),
                            OwnerLanguage = CultureInfo.GetCultureInfo(language),
                            OwnerName = owner.Name,
                            ReferencedID = new ContentReference(target.Id),
                            ReferencedLanguage = CultureInfo.GetCultureInfo(target.MasterLanguage),
                        });
                    }
                }
            }
        }
        return result;
    }

    private static bool References(ContentData content, int id, string permanentLink, int depth)
        => depth < 8 && PropertyDataCollection.SiteProperties(content.GetType()).Any(p => p.GetValue(content) switch
        {
            ContentReference link => link.ID == id && string.IsNullOrEmpty(link.ProviderName),
            ContentArea area => area.Items.Any(i => i.ContentLink?.ID == id || i.InlineBlock != null && References(i.InlineBlock, id, permanentLink, depth + 1)),
            XhtmlString html => html.ToHtmlString().Contains(permanentLink, StringComparison.OrdinalIgnoreCase),
            Url url => url.ToString().Contains(permanentLink, StringComparison.OrdinalIgnoreCase),
            BlockData block => References(block, id, permanentLink, depth + 1),
            _ => false,
        });

    // ---- versions ----

    public ContentVersion? LoadCommonDraft(ContentReference contentLink, string languageBranch)
        => VersionOf(contentLink, r => r.CommonDraft(LanguageOf(r, languageBranch)));

    public ContentVersion? LoadPublished(ContentReference contentLink, string languageBranch)
        => VersionOf(contentLink, r => r.Published(LanguageOf(r, languageBranch)));

    public ContentVersion? Load(ContentReference contentLink)
        => VersionOf(contentLink, r => r.Versions.FirstOrDefault(v => v.WorkId == contentLink.WorkID));

    void IContentVersionRepository.Delete(ContentReference contentLink)
    {
        lock (_gate)
        {
            if (_items.TryGetValue(contentLink.ID, out var record))
            {
                record.Versions.RemoveAll(v => v.WorkId == contentLink.WorkID);
                Interlocked.Increment(ref _version);
            }
        }
    }

    private static string LanguageOf(ContentRecord record, string languageBranch) => string.IsNullOrEmpty(languageBranch) ? record.MasterLanguage : languageBranch;

    private ContentVersion? VersionOf(ContentReference contentLink, Func<ContentRecord, VersionRecord?> pick)
    {
        if (ContentReference.IsNullOrEmpty(contentLink)) return null;
        lock (_gate)
        {
            return _items.TryGetValue(contentLink.ID, out var record) && pick(record) is { } version ? Describe(record, version) : null;
        }
    }

    private static ContentVersion Describe(ContentRecord record, VersionRecord version) => new()
    {
        ContentLink = new ContentReference(record.Id, version.WorkId),
        Name = (version.Content as IContent)?.Name ?? record.Name,
        LanguageBranch = version.Language,
        Status = version.Status,
        Saved = version.Saved,
        SavedBy = version.SavedBy,
        IsCommonDraft = record.CommonDraft(version.Language) == version,
        IsMasterLanguageBranch = version.Language == record.MasterLanguage,
    };

    // ---- usage ----

    public IList<ContentUsage> ListContentOfContentType(ContentType contentType)
    {
        lock (_gate)
        {
            return _items.Values.Where(r => r.ContentType.ID == contentType.ID && !r.Deleted)
                .SelectMany(r => r.Versions.Select(v => new ContentUsage
                {
                    ContentLink = new ContentReference(r.Id, v.WorkId),
                    LanguageBranch = v.Language,
                    Name = (v.Content as IContent)?.Name ?? r.Name,
                    ContentTypeID = contentType.ID,
                }))
                .ToList();
        }
    }

    /// <summary>Adds an item as it stands in the content file (used at start).</summary>
    internal void Load(ContentData content, ContentType contentType, int id, int parentId, Guid guid, string language, VersionStatus status, DateTime saved)
    {
        lock (_gate)
        {
            if (!_items.TryGetValue(id, out var record))
            {
                _items[id] = record = new ContentRecord(id, guid == Guid.Empty ? Guid.NewGuid() : guid, contentType, language) { ParentId = parentId };
            }
            if (!record.Languages.Contains(language)) record.Languages.Add(language);
            if (content is IContent named && string.IsNullOrEmpty(record.Name)) record.Name = named.Name;
            record.Versions.Add(new VersionRecord { WorkId = ++_lastWorkId, Language = language, Content = content, Status = status, Saved = saved });
        }
    }

    private sealed class ContentRecord(int id, Guid guid, ContentType contentType, string masterLanguage)
    {
        public int Id { get; } = id;
        public Guid Guid { get; } = guid;
        public ContentType ContentType { get; } = contentType;
        public string MasterLanguage { get; } = masterLanguage;
        public List<string> Languages { get; } = [masterLanguage];
        public List<VersionRecord> Versions { get; } = [];
        public int ParentId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Deleted { get; set; }

        public VersionRecord? Published(string language)
            => Versions.LastOrDefault(v => v.Language == language && v.Status == VersionStatus.Published);

        /// <summary>The version editors work on: the newest one that is neither replaced nor rejected.</summary>
        public VersionRecord? CommonDraft(string language)
            => Versions.LastOrDefault(v => v.Language == language && v.Status is not (VersionStatus.PreviouslyPublished or VersionStatus.Rejected));
    }

    private sealed class VersionRecord
    {
        public int WorkId { get; init; }
        public string Language { get; init; } = string.Empty;
        public ContentData Content { get; set; }
        public VersionStatus Status { get; set; }
        public DateTime Saved { get; set; }
        public string? SavedBy { get; set; }
    }
}

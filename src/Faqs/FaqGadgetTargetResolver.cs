/*
 * Turns a content id, property path and language into a checked ResolvedFaqList, and refuses
 * through FaqGadgetRefusals at each step that fails. Resolve loads the draft, follows the path
 * through nested content, checks edit rights on the context and on the owning content, and applies
 * the language rules. It then requires the FAQ generator attribute and at least one converter.
 * ResolveTrusted runs Resolve again, filling gaps in the input from a previously returned target,
 * and refuses when the new target differs from the claimed one.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqGadgetTargetResolver
{
    private readonly FaqGadgetContentReader _content;
    private readonly FaqGadgetAccess _access;
    private readonly FaqGadgetSourceResolver _sources;
    private readonly FaqModelConverterRegistry _converterRegistry;
    private readonly IContentTypeRepository _contentTypeRepository;
    private readonly FaqGadgetRefusals _refusals;

    public FaqGadgetTargetResolver(FaqGadgetContentReader content,
        FaqGadgetAccess access,
        FaqGadgetSourceResolver sources,
        FaqModelConverterRegistry converterRegistry,
        IContentTypeRepository contentTypeRepository,
        FaqGadgetRefusals refusals)
    {
        _content = content;
        _access = access;
        _sources = sources;
        _converterRegistry = converterRegistry;
        _contentTypeRepository = contentTypeRepository;
        _refusals = refusals;
    }

    public ResolvedFaqList Resolve(string contextContentId,
        string propertyPath,
        string language,
        bool requireWritable = false)
    {
        if (!ContentReference.TryParse(contextContentId, out var parsedContextLink))
        {
            throw _refusals.Because(() => LocalizationResources.General.InvalidContentLink);
        }

        // A blank language becomes null, so later checks read it as "no language requested"
        // instead of comparing against whitespace.
        language = string.IsNullOrWhiteSpace(language) ? null : language;

        var context = _content.GetDraft(parsedContextLink, language);
        if (context is null || !_access.CanEdit(context))
        {
            throw _refusals.CannotBeEdited();
        }

        // The callback loads nested content in the same language while the path is walked. A null
        // result means the path did not resolve.
        var list = FaqPropertyPath.Find(
            context,
            propertyPath,
            (value, index) => _content.GetNestedContent(value, index, language))
            ?? throw _refusals.Because(() => LocalizationResources.Property.PropertyNotFound, propertyPath);

        var owner = list.Owner;
        // The property may live on nested content, so the owner is checked separately. When the
        // owner is the context itself, the earlier check already covered it.
        if (owner != context && !_access.CanEdit(owner))
        {
            throw _refusals.CannotBeEdited();
        }

        // && binds tighter than ||, so write rights are tested here only when requireWritable is
        // set.
        if (!IsEditableInLanguage(owner, list.PropertyData, language) || requireWritable && !CanWriteList(owner, language))
        {
            throw _refusals.CannotBeEdited();
        }

        // Only properties carrying an IAiFaqsGeneratorAttribute are eligible. The first one found
        // is passed to the source resolver.
        var generatorAttribute = list.PropertyInfo.GetCustomAttributes().OfType<IAiFaqsGeneratorAttribute>().FirstOrDefault()
            ?? throw _refusals.Because(() => LocalizationResources.FaqGadget.PropertyNotConfigured);

        var converters = _converterRegistry.ResolveAll(list.PropertyInfo);
        if (converters.Count == 0)
        {
            throw _refusals.Because(() => LocalizationResources.Faq.CannotResolveFaqModelConverter);
        }

        // Falls back to the parsed context link when the owner has no link of its own.
        var ownerLink = owner.ContentLink ?? parsedContextLink;
        var target = CreateTarget(ownerLink, list, converters, language);
        var source = _sources.Resolve(parsedContextLink, context, list, generatorAttribute, converters, language);

        // When requireWritable is true, writability was already proven above and is not checked
        // again. Otherwise it is computed here.
        return new ResolvedFaqList(ownerLink, list.Path, language, list.PropertyData, converters, target, source, requireWritable || CanWriteList(owner, language));
    }

    public ResolvedFaqList ResolveTrusted(FaqGadgetOperationInput input, bool requireWritable = true)
    {
        // The input must carry a target from an earlier resolution, or the call is refused.
        var claimed = input.ResolvedContext?.Target ?? throw _refusals.CannotBeEdited();

        // A language given in both the input and the claim must match, ignoring case. If either
        // side is blank, this check is skipped.
        if (!string.IsNullOrWhiteSpace(input.Language) && !string.IsNullOrWhiteSpace(claimed.Language)
            && !string.Equals(input.Language, claimed.Language, StringComparison.OrdinalIgnoreCase))
        {
            throw _refusals.CannotBeEdited();
        }

        // Each blank input field is filled from the claimed target, so non-blank input values take
        // precedence.
        var resolved = Resolve(
            string.IsNullOrWhiteSpace(input.ContextContentId) ? claimed.ContentLink : input.ContextContentId,
            string.IsNullOrWhiteSpace(input.TargetPropertyPath) ? claimed.TargetPropertyName : input.TargetPropertyPath,
            string.IsNullOrWhiteSpace(input.Language) ? claimed.Language : input.Language,
            requireWritable);

        // Even after Resolve succeeds, the result must point at the same property, language and
        // content as the claim.
        if (!IsSameTarget(claimed, resolved.Target))
        {
            throw _refusals.CannotBeEdited();
        }

        return resolved;
    }

    internal static bool IsSameTarget(FaqGadgetTarget claimed, FaqGadgetTarget resolved)
    {
        if (!string.Equals(claimed.TargetPropertyName, resolved.TargetPropertyName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Blank languages become null so that an empty string and null compare equal.
        var claimedLanguage = string.IsNullOrWhiteSpace(claimed.Language) ? null : claimed.Language;
        var resolvedLanguage = string.IsNullOrWhiteSpace(resolved.Language) ? null : resolved.Language;
        if (!string.Equals(claimedLanguage, resolvedLanguage, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!ContentReference.TryParse(claimed.ContentLink, out var claimedLink)
            || !ContentReference.TryParse(resolved.ContentLink, out var resolvedLink))
        {
            return false;
        }

        // Work ids are ignored, so two versions of the same content match. For example, links 12_5
        // and 12_7 count as the same target.
        return claimedLink.CompareToIgnoreWorkID(resolvedLink);
    }

    private static bool IsEditableInLanguage(IContent owner, PropertyData property, string language)
    {
        // Language-specific properties, and owners without language branches, are always editable
        // here. A shared property is editable only on the master branch, and only when the
        // requested language is the loaded one. For example, an owner loaded as sv with master en
        // is refused.
        if (property.IsLanguageSpecific || owner is not ILocalizable localizable)
        {
            return true;
        }

        return !IsFallbackLanguage(localizable, language)
            && string.Equals(localizable.Language.Name, localizable.MasterLanguage.Name, StringComparison.OrdinalIgnoreCase);
    }

    private bool CanWriteList(IContent owner, string language) =>
        _access.CanWrite(owner)
        && (owner is not ILocalizable localizable || !IsFallbackLanguage(localizable, language));

    private static bool IsFallbackLanguage(ILocalizable owner, string language)
    {
        // A blank request never counts as fallback. Otherwise, the result is true when the loaded
        // branch differs from the requested one, for example de requested and en loaded.
        return !string.IsNullOrWhiteSpace(language) && !string.Equals(
            owner.Language.Name,
            language,
            StringComparison.OrdinalIgnoreCase);
    }

    private FaqGadgetTarget CreateTarget(ContentReference ownerLink, FaqPropertyLocation list, IReadOnlyList<IFaqModelConverter> converters, string language)
    {
        var propertyType = list.PropertyInfo.PropertyType;
        var isContentArea = propertyType == typeof(ContentArea);
        // The first converter's type is the primary one. The null check below covers a type that
        // has no content type.
        var primaryContentType = _contentTypeRepository.Load(converters[0].FaqType);
        // Types that load no content type are dropped by OfType.
        var supportedContentTypes = converters
            .Select(converter => _contentTypeRepository.Load(converter.FaqType))
            .OfType<ContentType>()
            .ToList();

        // ContentArea targets require the primary content type, while list targets do not.
        if (isContentArea && primaryContentType is null)
        {
            throw _refusals.Because(() => LocalizationResources.ContentTypeProperty.ContentTypeNotFound, converters[0].FaqType);
        }

        return new FaqGadgetTarget
        {
            ContentLink = ownerLink.ToString(),
            Language = language,
            TargetPropertyName = list.Path,
            Name = list.Path,
            Label = ContentIssueHelpers.GetDisplayNameFromProperty(list.PropertyInfo),
            PropertyType = propertyType.FullName ?? propertyType.Name,
            IsContentArea = isContentArea,
            ContentTypeId = primaryContentType?.ID,
            TypeIdentifier = primaryContentType?.ModelTypeString,
            ContentTypeName = primaryContentType?.DisplayName ?? primaryContentType?.Name,
            SupportedContentTypeIds = supportedContentTypes.Select(contentType => contentType.ID).ToList(),
            SupportedTypeIdentifiers = supportedContentTypes
                .Select(contentType => contentType.ModelTypeString)
                .Where(typeIdentifier => !string.IsNullOrWhiteSpace(typeIdentifier))
                .Select(typeIdentifier => typeIdentifier!)
                .ToList()
        };
    }
}

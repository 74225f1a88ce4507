/*
 * Adapts a typed converter for one FAQ item type to the untyped IFaqModelConverter interface.
 * Subclasses supply the typed conversions. The base casts incoming IFaq values to TFaq, reports
 * IList<TFaq> as the list type and TFaq as the item type, and turns a sequence of models into a
 * List<TFaq>.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public abstract class FaqModelConverterBase<TFaq> : IFaqModelConverter
    where TFaq : class, IFaq, new()
{
    public abstract TFaq ConvertFromModel(IContentRepository contentRepository, ContentReference parentContentLink, FaqModel model);

    public abstract bool IsXhtmlStringQuestion { get; }

    public abstract bool IsXhtmlStringAnswer { get;  }

    public abstract FaqModel ConvertToModel(TFaq faq);

    public virtual int Priority => 0;

    /// <summary>
    /// The cast throws InvalidCastException when faq is not a TFaq, so callers must pick the
    /// converter by FaqType first.
    /// </summary>
    public FaqModel ConvertToModel(IFaq faq) => ConvertToModel((TFaq)faq);

    public virtual bool TryApplyModel(TFaq existingFaq, FaqModel model) => false;

    /// <summary>
    /// Items of another type return false instead of throwing. The typed default also returns
    /// false, so an update in place happens only when a subclass overrides it.
    /// </summary>
    bool IFaqModelConverter.TryApplyModel(IFaq existingFaq, FaqModel model) =>
        existingFaq is TFaq faq && TryApplyModel(faq, model);

    public System.Type FaqListType => typeof(IList<TFaq>);

    public System.Type FaqType => typeof(TFaq);

    object IFaqModelConverter.ConvertFromModels(IContentRepository contentRepository,
        ContentReference parentContentLink, IEnumerable<FaqModel> models) =>
        models.Select(x => ConvertFromModel(contentRepository, parentContentLink, x)).ToList();
}

/*
 * Maps XhtmlStringFaq items to and from the generic FaqModel, treating the question as plain text
 * and the answer as rich text.
 */
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

namespace Dorvatix.CMS.AiAssistant.Faqs;

public class XhtmlStringFaqModelConverter : FaqModelConverterBase<XhtmlStringFaq>
{
    public override XhtmlStringFaq ConvertFromModel(
        IContentRepository contentRepository,
        ContentReference parentContentLink,
        FaqModel model)
    {
        // The model's Id is kept, so a round trip preserves item identity, and the answer string
        // is wrapped as XhtmlString markup.
        var faq = new XhtmlStringFaq
        {
            Id = model.Id,
            Question = model.Question,
            Answer = new XhtmlString(model.Answer)
        };

        return faq;
    }

    public override bool IsXhtmlStringQuestion => false;

    public override bool IsXhtmlStringAnswer => true;

    public override FaqModel ConvertToModel(XhtmlStringFaq xhtmlStringFaq)
    {
        return new FaqModel
        {
            Id = xhtmlStringFaq.Id,
            Question = xhtmlStringFaq.Question ?? "",
            Answer = xhtmlStringFaq.Answer?.ToHtmlString() ?? ""
        };
    }
}

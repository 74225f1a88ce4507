/*
 * Maps between the shared FaqModel and XhtmlStringFaq. On the way in, the model's answer markup is
 * wrapped in an XhtmlString, and on the way out it is rendered back to HTML.
 */
using EPiServer;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

namespace Dorvatix.CMS.AiAssistant.Faqs.XhtmlStringFaqs
{
    public class XhtmlStringFaqModelConverter : FaqModelConverterBase<XhtmlStringFaq>
    {
        public override XhtmlStringFaq ConvertFromModel(IContentRepository contentRepository, ContentReference parentContentLink, FaqModel model) =>
            new()
            {
                Id = model.Id,
                Question = model.Question,
                Answer = new XhtmlString(model.Answer),
            };

        public override bool IsXhtmlStringQuestion => false;

        public override bool IsXhtmlStringAnswer => true;

        /// <summary>
        /// A null question or answer becomes an empty string, so the model never carries null text.
        /// </summary>
        public override FaqModel ConvertToModel(XhtmlStringFaq xhtmlStringFaq) => new()
        {
            Id = xhtmlStringFaq.Id,
            Question = xhtmlStringFaq.Question ?? "",
            Answer = xhtmlStringFaq.Answer?.ToHtmlString() ?? "",
        };
    }
}

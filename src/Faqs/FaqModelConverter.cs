/*
 * Maps between the plain Faq list item and the shared FaqModel by copying Id, Question and Answer
 * in both directions.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs; 

public class FaqModelConverter : FaqModelConverterBase<Faq>
{
    public override Faq ConvertFromModel(IContentRepository contentRepository, ContentReference parentContentLink, FaqModel model)
    {
        return new Faq
        {
            Id = model.Id,
            Question = model.Question,
            Answer = model.Answer
        };
    }

    /// <summary>
    /// Both flags report false, so neither Faq text field is treated as an XhtmlString.
    /// </summary>
    public override bool IsXhtmlStringQuestion => false;

    public override bool IsXhtmlStringAnswer => false;

    public override FaqModel ConvertToModel(Faq faq)
    {
        return new FaqModel
        {
            Id = faq.Id,
            Question = faq.Question,
            Answer = faq.Answer
        };
    }
}

/*
 * Adds to FaqModel a current question and answer, each with a flag telling whether it is held as
 * an XHTML string.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs {
    public class FaqViewModel : FaqModel {
        public string? CurrentQuestion { get; set; }
        public string? CurrentAnswer { get; set; }
        public bool IsXhtmlStringQuestion { get; set; }
        public bool IsXhtmlStringAnswer { get; set; }
    }
}

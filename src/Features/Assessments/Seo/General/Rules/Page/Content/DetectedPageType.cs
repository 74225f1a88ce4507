/*
 * Page types assigned during content checks; since Unknown is listed first, it is the default
 * value 0.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Content;

internal enum DetectedPageType
{
    Unknown,        // Fallback when no specific type matched
    Standard,       // Regular content page (blog, about, landing, etc.)
    Article,        // News article, press release
    Product,        // Product detail page 
    Category,       // Product category/collection page
    Faq,            // FAQ page
    Excluded,       // Page excluded in CMS setting
}

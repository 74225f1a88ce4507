/*
 * Kinds of content field that a content issue can concern.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum ContentIssueType
{
    AltText,
    MetaTitle,
    MetaDescription,
    Introduction,
    Faq,
    Title,
    Missing,
    Translation,
    Dynamic,
    CoreWebVitals,
    Img,
    ContentManipulation,
    EditorialGuidelinesConsistency,
    Link,
    Text
}

/*
 * Three FAQ states, numbered implicitly: New 0, Existing 1, ExistingModified 2.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public enum FaqStatus
{
    New,
    Existing,
    ExistingModified
}

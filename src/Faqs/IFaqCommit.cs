/*
 * Commits an FAQ value, which is typed only as object.
 */
namespace Dorvatix.CMS.AiAssistant.Faqs;

internal interface IFaqCommit
{
    void Commit(object value);
}

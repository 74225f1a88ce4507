/*
 * Looks up translated interface texts by property selector and reports the editor's language.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

using System.Linq.Expressions;

public interface ILocalizationService
{
    string Translate(Expression<Func<string>> memberSelector);

    string GetUiLanguage() => "en";
}

/*
 * Builds FaqGadgetRefusedException instances whose messages are already localized, giving the
 * gadget one exception type for every reason an operation is refused.
 */
using System;
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal sealed class FaqGadgetRefusals
{
    private readonly ILocalizationService _localizationService;

    public FaqGadgetRefusals(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    public string Translate(Expression<Func<string>> message) => _localizationService.Translate(message);

    /// <summary>
    /// string.Format runs only when arguments are given. A translation without arguments is used as
    /// it stands, so literal braces in it cannot cause a FormatException.
    /// </summary>
    public FaqGadgetRefusedException Because(Expression<Func<string>> message, params object[] arguments) =>
        new(arguments.Length == 0 ? Translate(message) : string.Format(Translate(message), arguments));

    public FaqGadgetRefusedException Because(string message) => new(message);

    public FaqGadgetRefusedException CannotBeEdited() => Because(() => LocalizationResources.FaqGadget.ContentCannotBeEdited);
}

internal sealed class FaqGadgetRefusedException : Exception
{
    public FaqGadgetRefusedException(string message) : base(message)
    {
    }
}

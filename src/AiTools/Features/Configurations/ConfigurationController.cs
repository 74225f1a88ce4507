/*
 * Serves the editor interface's configuration. It returns whether the scan button is hidden and,
 * for meta title and meta description, the length criteria plus a guideline and hint picked for
 * the current UI language.
 */
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Configurations;

public class ConfigurationController : AiToolsApiControllerBase
{
    private readonly DorvatixOptions _options;
    private readonly ILocalizationService _localizationService;

    public ConfigurationController(DorvatixOptions options, ILocalizationService localizationService)
    {
        _options = options;
        _localizationService = localizationService;
    }

    /// <summary>
    /// Each guideline is chosen by an exact match on the UI language, falling back to the entry
    /// with no language. Example: with UI language sv and guidelines for en and null, the null
    /// entry is picked. With neither present, guideline and hint become empty strings.
    /// </summary>
    public ActionResult<GetConfigurationResponse> Get()
    {
        var uiLanguage = _localizationService.GetUiLanguage();
        
        var metaTitleOptions = _options.AiAssistantOptions.MetaTitle;
        var title = metaTitleOptions.Guidelines.FirstOrDefault(x => x.Language == uiLanguage) ?? 
                    metaTitleOptions.Guidelines.FirstOrDefault(x => x.Language == null);

        var metaDescriptionOptions = _options.AiAssistantOptions.MetaDescription;
        var description = metaDescriptionOptions.Guidelines.FirstOrDefault(x => x.Language == uiLanguage) ?? 
                          metaDescriptionOptions.Guidelines.FirstOrDefault(x => x.Language == null);
        
        // Only the guideline and hint depend on the language. Length criteria and HideScanButton
        // are copied from the options unchanged, and ToActionResult wraps the response for this
        // controller.
        return new GetConfigurationResponse
        {
            Data = new GetConfigurationModel
            {
                HideScanButton = _options.AiAssistantOptions.HideScanButton,
                MetaTitle = new GetConfigurationModel.MetaOptionsModel
                {
                    LengthCriteria = metaTitleOptions.LengthCriteria,
                    LengthGuideline = title?.LengthGuideline ?? string.Empty,
                    LengthHint = title?.LengthHint ?? string.Empty
                },
                MetaDescription = new GetConfigurationModel.MetaOptionsModel
                {
                    LengthCriteria = metaDescriptionOptions.LengthCriteria,
                    LengthGuideline = description?.LengthGuideline ?? string.Empty,
                    LengthHint = description?.LengthHint ?? string.Empty
                }
            }
        }.ToActionResult(this);
    }
}

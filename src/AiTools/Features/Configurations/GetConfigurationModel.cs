/*
 * Carries the configuration sent to the editor interface. Every property has a non-null default,
 * so an unset meta section reads as empty strings and an empty criteria list.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Configurations;

public class GetConfigurationModel
{
    public bool HideScanButton { get; set; }
    
    public class MetaOptionsModel
    {
        public string LengthGuideline { get; set; } = string.Empty;
        public string LengthHint { get; set; } = string.Empty;
        public IEnumerable<LengthCriterion> LengthCriteria { get; set; } = [];
    }
    
    public MetaOptionsModel MetaTitle { get; set; } = new();
    public MetaOptionsModel MetaDescription { get; set; } = new();
}

/*
 * Holds one country as a name and an id, both empty strings when unset.
 */
using System.ComponentModel.DataAnnotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public class GoogleCountryModel
{
    public string Name { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
} 

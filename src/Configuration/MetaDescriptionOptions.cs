/*
 * Default SEO guidance for meta descriptions: localized guideline texts and length bands, each
 * pairing a length range with a length type and a severity.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Enums;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public class MetaDescriptionOptions
{
    /// <summary>
    /// The first entry sets no Language, while the second is marked "sv"; both carry the same two
    /// texts.
    /// </summary>
    public IEnumerable<LocalizedGuidelines> Guidelines { get; set; } =
    [
        new()
        {
            LengthGuideline = "The meta description provides a brief summary of the page and is used by search engines to display information in search results.",
            LengthHint = "SEO-friendly descriptions are 120-158 characters long, but search results may show more or less depending on the browser, device, and search engine."
        },
        new()
        {
            Language = "sv",
            LengthGuideline = "Meta-beskrivningen ger en kort sammanfattning av sidan och används av sökmotorer för att visa information i sökresultaten.",
            LengthHint = "SEO-vänliga beskrivningar är 120-158 tecken långa, men sökresultat kan visa fler eller färre tecken beroende på webbläsare, enhet och sökmotor."
        },
    ];

    /// <summary>
    /// Read as inclusive, the bounds meet without gaps or overlap: up to 50 is a too-short error,
    /// 51–99 a too-short warning, 100–160 correct, 161–220 a too-long warning and 221 and up a
    /// too-long error. A null bound leaves that side open. For example, a 130-character description
    /// falls in the correct band, and one of 200 characters falls in the too-long warning band.
    /// </summary>
    public IEnumerable<LengthCriterion> LengthCriteria { get; set; } =
    [
        new()
        {
            // Min is null here, so this band has no lower limit.
            LengthType = (int)LengthConditionType.TooShort,
            Severity = (int)Severity.Error,
            Min = null,
            Max = 50
        },
        new()
        {
            LengthType = (int)LengthConditionType.TooShort,
            Severity = (int)Severity.Warning,
            Min = 51,
            Max = 99
        },
        new()
        {
            LengthType = (int)LengthConditionType.Range,
            Severity = (int)Severity.Correct,
            Min = 100,
            Max = 160
        },
        new()
        {
            LengthType = (int)LengthConditionType.TooLong,
            Severity = (int)Severity.Warning,
            Min = 161,
            Max = 220
        },
        new()
        {
            LengthType = (int)LengthConditionType.TooLong,
            Severity = (int)Severity.Error,
            Min = 221,
            Max = null
        }
    ];
}

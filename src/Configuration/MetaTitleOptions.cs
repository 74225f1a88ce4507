/*
 * Default SEO guidance for meta titles: localized guideline texts and length bands, each pairing a
 * length range with a length type and a severity.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Enums;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;

namespace Dorvatix.CMS.AiAssistant.Configuration;

public class MetaTitleOptions
{
    /// <summary>
    /// The first entry sets no Language, while the second is marked "sv"; both carry the same two
    /// texts.
    /// </summary>
    public IEnumerable<LocalizedGuidelines> Guidelines { get; set; } =
    [
        new()
        {
            LengthGuideline = "The title element is required and crucial for SEO, shaping how your page appears in search results. It also shows in browser tabs and bookmarks.",
            LengthHint = @"SEO-friendly titles are 50-60 characters long, but search results may show more or less depending on the browser, device, and search engine."
        },
        new()
        {
            Language = "sv",
            LengthGuideline = "Title-elementet är nödvändigt och avgörande för SEO, eftersom det bestämmer hur din sida visas i sökresultaten. Det visas också i webbläsartabbar och bokmärken.",
            LengthHint = @"SEO-vänliga titlar är 50-60 tecken långa, men sökresultat kan visa fler eller färre tecken beroende på webbläsare, enhet och sökmotor."
        },
    ];

    /// <summary>
    /// Read as inclusive, the bounds meet without gaps or overlap: up to 29 is a too-short error,
    /// 30–49 a too-short warning, 50–60 correct, 61–80 a too-long warning and 81 and up a too-long
    /// error. A null bound leaves that side open. For example, a 55-character title is correct, and
    /// one of 75 characters falls in the too-long warning band.
    /// </summary>
    public IEnumerable<LengthCriterion> LengthCriteria { get; set; } =
    [
        new()
        {
            // Min is null here, so this band has no lower limit.
            LengthType = (int)LengthConditionType.TooShort,
            Severity = (int)Severity.Error,
            Min = null,
            Max = 29
        },
        new()
        {
            LengthType = (int)LengthConditionType.TooShort,
            Severity = (int)Severity.Warning,
            Min = 30,
            Max = 49
        },
        new()
        {
            LengthType = (int)LengthConditionType.Range,
            Severity = (int)Severity.Correct,
            Min = 50,
            Max = 60
        },
        new()
        {
            LengthType = (int)LengthConditionType.TooLong,
            Severity = (int)Severity.Warning,
            Min = 61,
            Max = 80
        },
        new()
        {
            LengthType = (int)LengthConditionType.TooLong,
            Severity = (int)Severity.Error,
            Min = 81,
            Max = null
        }
    ];
}

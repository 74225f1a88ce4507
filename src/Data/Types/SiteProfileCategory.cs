using System.ComponentModel;

namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// Site profile categories; each carries a human-readable label in a System.ComponentModel
/// Description attribute.
/// </summary>
public enum SiteProfileCategory
{
    [Description("Alt text")]
    AltText,

    [Description("Metadata")]
    Metadata,

    [Description("FAQ")]
    Faq,

    [Description("Assessment")]
    Assessment,

    // The name the site profile service and its totals use for the alt-text category.
    [Description("Alt text")]
    Altit = AltText,

    [Description("Content")]
    Content,

    [Description("Broken links")]
    BrokenLinks,

    [Description("Stale")]
    Stale
}

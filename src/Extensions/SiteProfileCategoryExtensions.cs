/*
 * Links site profile categories to the content issue scanner: a fixed set of scanner categories
 * and the issue types each one detects.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Extensions;

public static class SiteProfileCategoryExtensions
{
    /// <summary>
    /// Categories handled by the Content Issue Scanner.
    /// </summary>
    public static SiteProfileCategory[] IssueScannerCategories { get; } =
    [
        SiteProfileCategory.AltText,
        SiteProfileCategory.Metadata,
        SiteProfileCategory.Faq
    ];

    /// <summary>
    /// Keep this set in step with ToContentIssueTypes, which gives an empty array for any other
    /// category. Metadata alone maps to two issue types, MetaTitle and MetaDescription.
    /// </summary>
    public static bool IsIssueScannerCategory(this SiteProfileCategory category)
        => IssueScannerCategories.Contains(category);

    /// <summary>
    /// Returns the ContentIssueType(s) detected for this scan category.
    /// </summary>
    public static ContentIssueType[] ToContentIssueTypes(this SiteProfileCategory category)
        => category switch
        {
            SiteProfileCategory.AltText =>
            [
                ContentIssueType.AltText
            ],
            SiteProfileCategory.Metadata =>
            [
                ContentIssueType.MetaTitle,
                ContentIssueType.MetaDescription
            ],
            SiteProfileCategory.Faq =>
            [
                ContentIssueType.Faq
            ],
            _ => []
        };
}

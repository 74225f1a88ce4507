/*
 * Maps requested content issue types to the site profile categories the issue scanner must run.
 * Categories keep the order of IssueScannerCategories, and an empty input yields an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Data.Types;

internal static class ContentIssueProfileCategoryMapper
{
    public static SiteProfileCategory[] GetCategoriesForIssueTypes(IEnumerable<ContentIssueType> issueTypes)
    {
        HashSet<ContentIssueType> requestedIssueTypes = issueTypes.ToHashSet();

        // Besides overlap with a category's own mapped types, requesting Introduction alone is
        // enough to include Metadata.
        return SiteProfileCategoryExtensions.IssueScannerCategories
            .Where(category => category.ToContentIssueTypes().Any(requestedIssueTypes.Contains) ||
                               (category == SiteProfileCategory.Metadata &&
                                requestedIssueTypes.Contains(ContentIssueType.Introduction)))
            .ToArray();
    }
}

/*
 * Checks the content issue scanner's analyzers against pages built in each test: lengths of the
 * meta title and description, whether FAQs are present, alt text on images in rich text, and how a
 * dotted target path is resolved. Analyzers and the property loader come from one service provider
 * built by AiToolsTestHost.Create. The Report helper looks an analyzer up by issue type and hands
 * it one property of the page, with MainBody named as the source.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Faqs;
using EPiServer.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.AiTools;

/// <summary>
/// The content issue scanner's rules, run by the analyzers the add-on registers on a page made here.
/// </summary>
public class IssueAnalysisRuleTests
{
    /// <summary>
    /// Static, so the provider is built once for the class and shared by all of its tests.
    /// </summary>
    private static readonly IServiceProvider Services = AiToolsTestHost.Create();

    /// <summary>
    /// Resolves the analyzer for the issue type and reports on the named property of the page. The
    /// source list always names MainBody, which is why each meta row expects MainBody as
    /// SourcePropertiesName. The out value is discarded.
    /// </summary>
    private static Issue? Report(ContentIssueType type, RulePage page, string property)
        => Services.GetRequiredService<IPropertyIssueAnalyzerResolver>().GetByContentIssueType(type)
            .ReportIssue([new PropertyDataPair.SourceProperty { SourcePropertyName = nameof(RulePage.MainBody) }], page.Property[property], out _);

    // Default bands: title 50-60 correct, 30-49 / 61-80 warnings, shorter or longer errors;
    // description 100-160 correct, 221 and longer an error.
    [Theory]
    [InlineData(ContentIssueType.MetaTitle, 0, IssueValidationType.Empty, false)]
    [InlineData(ContentIssueType.MetaTitle, 20, IssueValidationType.InvalidLength, false)]
    [InlineData(ContentIssueType.MetaTitle, 55, IssueValidationType.Resolved, true)]
    [InlineData(ContentIssueType.MetaTitle, 70, IssueValidationType.Resolved, true)]
    [InlineData(ContentIssueType.MetaTitle, 95, IssueValidationType.InvalidLength, false)]
    [InlineData(ContentIssueType.MetaDescription, 0, IssueValidationType.Empty, false)]
    [InlineData(ContentIssueType.MetaDescription, 130, IssueValidationType.Resolved, true)]
    [InlineData(ContentIssueType.MetaDescription, 240, IssueValidationType.InvalidLength, false)]
    public void Meta_title_and_description_are_judged_by_the_configured_length_bands(ContentIssueType type, int length, IssueValidationType expected, bool resolved)
    {
        // A length of 0 becomes null rather than an empty string, so the Empty rows test a missing
        // value.
        var text = length == 0 ? null : new string('a', length);
        // Both properties get the same text, so whichever one the issue type selects holds the
        // generated length.
        var page = new RulePage { MetaTitle = text, MetaDescription = text };

        // Title rows read MetaTitle and every other type reads MetaDescription.
        var issue = Report(type, page, type == ContentIssueType.MetaTitle ? nameof(RulePage.MetaTitle) : nameof(RulePage.MetaDescription));

        // The null-forgiving operator means a missing issue fails the test with an exception when
        // Type is read.
        Assert.Equal(expected, issue!.Type);
        // A title of 70 falls in the 61-80 warning band yet is expected to be resolved, so a
        // warning length counts as resolved. Titles of 20 and 95 fall outside both bands and give
        // InvalidLength.
        Assert.Equal(resolved, issue.IsResolved);
        Assert.Equal(nameof(RulePage.MainBody), issue.SourcePropertiesName);
    }

    [Fact]
    public void A_page_without_faqs_has_an_open_faq_issue_and_one_with_faqs_has_none()
    {
        // An empty FAQ list expects Empty and unresolved, and a single question-answer pair is
        // enough to resolve the issue.
        var missing = Report(ContentIssueType.Faq, new RulePage { Faqs = [] }, nameof(RulePage.Faqs));
        var present = Report(ContentIssueType.Faq, new RulePage { Faqs = [new Faq { Question = "Q?", Answer = "A." }] }, nameof(RulePage.Faqs));

        Assert.Equal((IssueValidationType.Empty, false), (missing!.Type, missing.IsResolved));
        Assert.Equal((IssueValidationType.Resolved, true), (present!.Type, present.IsResolved));
    }

    [Fact]
    public void Every_image_in_rich_text_is_checked_for_its_own_alt_text()
    {
        // There are three images: one with no alt, one with alt, and one with alt but no src.
        var page = new RulePage { MainBody = new XhtmlString("<p><img src=\"/globalassets/a.png\"><img src=\"/globalassets/b.png\" alt=\"A bird\"><img alt=\"no source\"></p>") };
        var analyzer = Services.GetRequiredService<IAltTextPropertyIssueAnalyzer>();

        // No target is passed and a fresh RoutedImageUrlCache is used. The expected count of 2
        // matches the two images that have a src, so the sourceless image is not counted.
        var issues = analyzer.ReportIssues(new PropertyDataPair.SourceProperty { SourceValue = page.MainBody }, null, new RoutedImageUrlCache(), out var count).ToList();

        Assert.Equal(2, count);
        // Issues come in document order: a.png without alt stays open and b.png with alt is
        // resolved. The open issue carries the image src as its SourceContentLink.
        Assert.Equal([false, true], issues.Select(x => x.IsResolved));
        Assert.Equal("/globalassets/a.png", issues[0].SourceContentLink);
    }

    [Fact]
    public void A_configured_target_path_through_a_plain_value_finds_no_target_rather_than_a_top_level_namesake()
    {
        var page = new RulePage { MainBody = new XhtmlString("<p>Body text.</p>"), MetaTitle = "Welcome" };
        // The path MainBody.MetaTitle steps into MainBody, which is rich text with no MetaTitle of
        // its own, while the page itself has a top-level MetaTitle holding Welcome.
        var setting = new ContentIssueProperty(0, Guid.Empty)
        {
            TargetPropertyName = $"{nameof(RulePage.MainBody)}.{nameof(RulePage.MetaTitle)}",
            ContentIssueType = ContentIssueType.MetaTitle,
            ContentIssueScanType = ContentIssueScanType.PropertyConfiguration,
        };

        // Assert.Single also checks that the loader returns exactly one source-target pair for the
        // setting.
        var pair = Assert.Single(Services.GetRequiredService<IPropertyLoader>().GetSourceTargetPropertyDataPairs(page, page, setting));

        // A null target shows the path is not resolved against the page's own top-level MetaTitle.
        Assert.Null(pair.TargetPropertyData);
    }
}

/*
 * Runs single page rules, each built by hand with its checkers, over HTML wrapped by Context, and
 * collects what each rule yields from its async stream. H1, redirect and noindex rules are checked
 * case by case for severity and message key. The last test puts two rules into
 * GeneralPageSeoAssessor to check that the score is shared out by each rule's impact. Context is
 * also used by PageSeoAssessmentTests to build its pages.
 */
using System.Net;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Assessors;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.H1;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Noindex;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect.Count;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect.Protocol;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Tests.Assessments;

/// <summary>
/// The live page rules (Rules.Page.*) run through AssessmentRuleBase on HTML made here.
/// </summary>
public class PageRuleTests
{
    /// <summary>
    /// Wraps head and body in a minimal HTML document with status OK and fixed preview and public
    /// URLs; the preview flag and redirect chains pass straight through to the context.
    /// </summary>
    internal static GeneralPageSeoAssessmentContext Context(string body, bool preview = false, List<string>? redirects = null, string head = "") =>
        new(ContentReference.EmptyReference, "en", "http://127.0.0.1:5080/preview", "http://127.0.0.1:5080/en/",
            HttpStatusCode.OK, $"<html><head>{head}</head><body>{body}</body></html>", preview, redirectChains: redirects);

    /// <summary>
    /// Drains the rule's async stream, giving the rule its own ImpactScore as the weight and
    /// keeping only the result from each pair.
    /// </summary>
    private static async Task<List<AssessmentResult>> RunAsync(IGeneralPageSeoAssessmentRule rule, GeneralPageSeoAssessmentContext context)
    {
        var results = new List<AssessmentResult>();
        await foreach (var (result, _) in rule.AssessAsync(context, rule.ImpactScore))
        {
            results.Add(result);
        }

        return results;
    }

    /// <summary>
    /// Cases: no h1 is missing; a blank first h1 is reported as Empty even though a second one has
    /// text; two filled h1s are a warning; exactly one passes.
    /// </summary>
    [Theory]
    [InlineData("", AssessmentSeverity.Error, "h1.existence.missing")]
    [InlineData("<h1> </h1><h1>Second</h1>", AssessmentSeverity.Error, "h1.existence.Empty")]
    [InlineData("<h1>First</h1><h1>Second</h1>", AssessmentSeverity.Warning, "h1.existence.multipleExist")]
    [InlineData("<h1>Only one</h1>", AssessmentSeverity.Pass, "h1.valid")]
    public async Task H1_rule_reports_missing_empty_and_multiple_headings(string body, AssessmentSeverity severity, string message)
    {
        // Assert.Single requires the rule to yield exactly one result per page.
        var result = Assert.Single(await RunAsync(new H1ExistencePageAssessmentRule([new H1MissingOrEmptyChecker()]), Context(body)));

        Assert.Equal(severity, result.Severity);
        Assert.Equal(message, result.Message);
    }

    /// <summary>
    /// A chain of one URL passes, two is a low-count warning, three is a high-count error, and a
    /// switch from http to https on the same host is a mixed-protocol error.
    /// </summary>
    [Theory]
    [InlineData(new[] { "https://a.example/" }, AssessmentSeverity.Pass, "redirect.optimal")]
    [InlineData(new[] { "https://a.example/", "https://b.example/" }, AssessmentSeverity.Warning, "redirect.redirectCount.low")]
    [InlineData(new[] { "https://a.example/", "https://b.example/", "https://c.example/" }, AssessmentSeverity.Error, "redirect.redirectCount.high")]
    [InlineData(new[] { "http://a.example/", "https://a.example/" }, AssessmentSeverity.Error, "redirect.protocol.mixed")]
    public async Task Redirect_rule_grades_the_chain_length_and_mixed_protocols(string[] chain, AssessmentSeverity severity, string message)
    {
        var rule = new RedirectPageAssessmentRule([new ProtocolChecker(), new RedirectCountChecker()]);

        // The spread turns the string array into the List the context takes.
        var results = await RunAsync(rule, Context("<h1>x</h1>", redirects: [.. chain]));

        Assert.Contains(results, x => x.Severity == severity && x.Message == message);
        // Only the optimal chain yields all-pass results; every other case must include at least
        // one non-pass result.
        Assert.Equal(severity == AssessmentSeverity.Pass, results.All(x => x.Severity == AssessmentSeverity.Pass));
    }

    /// <summary>
    /// Upper-case NOINDEX is still flagged, index is valid, and a preview page gets no noindex
    /// result at all.
    /// </summary>
    [Theory]
    [InlineData("<meta name=\"robots\" content=\"NOINDEX, follow\">", false, "noindex.noindex")]
    [InlineData("<meta name=\"robots\" content=\"index\">", false, "noindex.valid")]
    [InlineData("<meta name=\"robots\" content=\"noindex\">", true, null)]
    public async Task Noindex_rule_flags_noindex_on_public_html_only(string head, bool preview, string? message)
    {
        var results = await RunAsync(new NoindexPageAssessmentRule([new NoindexChecker()]), Context("<h1>x</h1>", preview, head: head));

        // SingleOrDefault allows at most one result, and a null message stands for no result.
        Assert.Equal(message, results.SingleOrDefault()?.Message);
    }

    [Fact]
    public async Task Assessor_shares_the_score_among_the_rules_by_impact()
    {
        // h1 (High, 7) fails, noindex (Critical, 13) passes: 13 of 20.
        IGeneralPageSeoAssessor assessor = new GeneralPageSeoAssessor(
        [
            new H1ExistencePageAssessmentRule([new H1MissingOrEmptyChecker()]),
            new NoindexPageAssessmentRule([new NoindexChecker()])
        ]);

        // The body has no h1 and the head no robots meta, so the h1 rule fails and the noindex
        // rule passes.
        var (score, results) = await assessor.AssessInParallelAsync(Context("<p>No heading</p>"), CancellationToken.None);

        // 13 of 20 is 0.65, read as 65 on a 0 to 100 scale and compared to 3 decimal places.
        Assert.Equal(65, score, 3);
        // Only the h1 rule falls under SeoBasic, so that category holds one group with one error
        // result.
        Assert.Equal(AssessmentSeverity.Error, Assert.Single(Assert.Single(results[AssessmentCategory.SeoBasic].Values)).Severity);
    }
}

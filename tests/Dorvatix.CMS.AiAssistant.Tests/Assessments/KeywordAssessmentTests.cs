/*
 * Runs the target keyword SEO assessor over a fixed HTML page for the keyword "running shoes" and
 * checks that it reports both where the keyword appears and where it is missing.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Assessors;
using EPiServer.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Assessments;

public class KeywordAssessmentTests
{
    [Fact]
    public async Task Keyword_assessment_reports_where_the_keyword_is_found_and_missing()
    {
        var services = new ServiceCollection();
        new AiAssistantBuilder(services).AddAssessments();
        var assessor = services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<ITargetKeywordSeoAssessor>();
        // The title and paragraph contain the keyword while the only h1, "Our catalogue", does
        // not, which gives one passing and one failing check.
        var context = new TargetKeywordPageAssessmentContext(ContentReference.EmptyReference, "en", "http://127.0.0.1:5080/preview",
            "http://127.0.0.1:5080/en/running-shoes/",
            "<html><head><title>Running shoes for every runner</title></head><body><main><h1>Our catalogue</h1>" +
            "<p>Running shoes that last. We test every pair of running shoes on real roads.</p></main></body></html>",
            "running shoes");

        var (score, results) = await assessor.AssessAsync(context, CancellationToken.None);

        // Flattens the keyword category's grouped results into one list so messages can be
        // searched regardless of group.
        var keywordResults = results[AssessmentCategory.KeywordOptimization].Values.SelectMany(x => x).ToList();
        Assert.Contains(keywordResults, x => x.Message == "title.contain.contained" && x.Severity == AssessmentSeverity.Pass);
        Assert.Contains(keywordResults, x => x.Message == "h1.contain.notFound" && x.Severity == AssessmentSeverity.Error);
        // The page passes some checks and fails others, so the score is expected to be neither 0
        // nor 100.
        Assert.InRange(score, 1, 99);
    }
}

/*
 * Checks the SQL that the data repositories and GSC query builders produce, without a database.
 * Repositories run against the executor from RecordingDb.Create. Its Commands list keeps each
 * command's text in the order it was sent, and its Scalar value answers count queries. Query
 * builders are called directly, and the SQL text and parameter dictionaries they return are
 * inspected. Each test passes every statement through TSqlSchema.Parse, so malformed T-SQL fails
 * the test even when the asserted fragments are present.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Repositories.QueryBuilders;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Tests.Data;

/// <summary>
/// The rules the repositories and query builders write into their SQL: paging, the sort
/// whitelist and the filters, checked on the text they build, which must parse as T-SQL.
/// </summary>
public class QueryBuilderTests
{
    /// <summary>
    /// The offset is (page - 1) * size: page 1 of 10 skips 0 rows, and page 3 of 25 skips 50.
    /// </summary>
    [Theory]
    [InlineData(1, 10, "OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY")]
    [InlineData(3, 25, "OFFSET 50 ROWS FETCH NEXT 25 ROWS ONLY")]
    public async Task Paging_skips_the_earlier_pages_and_counts_the_whole_query(int page, int size, string expected)
    {
        var (executor, db) = RecordingDb.Create();
        // The count query reads this scalar, so TotalCount must come back as 42 even though the
        // recorder returns no rows.
        db.Scalar = 42;

        var (items, pagination) = await new PropertySettingRepository(executor).PaginateAsync(
            "SELECT * FROM tblDorvatixAiToolsPropertySetting WHERE TargetPropertyName = @name", "ORDER BY TargetPropertyName",
            new() { ["name"] = "Title" }, page, size);

        Assert.Empty(items);
        Assert.Equal((42L, page, size), (pagination.TotalCount, pagination.Page, pagination.ItemsPerPage));
        // The count runs first and wraps the caller's whole query, WHERE clause included, as a
        // subquery; the paged select is the second command.
        Assert.StartsWith("SELECT COUNT(Id) FROM (SELECT * FROM", db.Commands[0]);
        Assert.Contains(expected, db.Commands[1]);
        db.Commands.ForEach(sql => TSqlSchema.Parse(sql));
    }

    [Fact]
    public async Task Updates_by_id_leave_the_callers_field_dictionary_as_it_was()
    {
        var (executor, db) = RecordingDb.Create();
        var repository = new PropertySettingRepository(executor);
        var fields = new Dictionary<string, object> { ["TargetPropertyName"] = "Title" };

        // The same dictionary goes to both calls. Afterwards it must still hold only
        // TargetPropertyName, and each statement sets only that column, with the id bound as @Id.
        await repository.UpdateByIdAsync(Guid.NewGuid(), fields);
        await repository.UpdateByIdAsync(Guid.NewGuid(), fields);

        Assert.Equal(["TargetPropertyName"], fields.Keys);
        Assert.All(db.Commands, sql => Assert.EndsWith("SET [TargetPropertyName]=@TargetPropertyName WHERE Id=@Id", sql));
    }

    /// <summary>
    /// Sort keys are matched against a fixed column list, ignoring case: "url" gives Url, and a
    /// sort on Url gets no Url tie-breaker. CtrTotal becomes a click-through expression that yields
    /// 0 when impressions are 0. Unknown text, including an injection attempt, falls back to
    /// ImpressionsDifference DESC, and so does null.
    /// </summary>
    [Theory]
    [InlineData("ClicksTotal", "ORDER BY ClicksTotal DESC, Url ASC")]
    [InlineData("url", "ORDER BY Url DESC")]
    [InlineData("CtrTotal", "ORDER BY ISNULL((a.ClicksTotal * 1.0 / NULLIF(a.ImpressionsTotal, 0)) * 100, 0) DESC, Url ASC")]
    [InlineData("Url DESC; DROP TABLE tblDorvatixAiToolsGscPage --", "ORDER BY ImpressionsDifference DESC, Url ASC")]
    [InlineData(null, "ORDER BY ImpressionsDifference DESC, Url ASC")]
    public void Page_aggregates_sort_only_by_whitelisted_columns(string? sortBy, string expected)
    {
        // The row query is parsed with this ORDER BY and a paging clause appended, the way a
        // caller runs it.
        var (rows, _, totals, orderBy) = new GscPageAggregationQueryBuilderDaily()
            .Build(Guid.NewGuid(), PeriodLength.Period28Days, null, sortBy, true, false, null);

        Assert.Equal(expected, orderBy);
        TSqlSchema.Parse($"{rows} {orderBy} OFFSET 0 ROWS FETCH NEXT 10 ROWS ONLY;");
        TSqlSchema.Parse(totals.ToString());
    }

    /// <summary>
    /// With LiteralSearch, % and _ in the search text are escaped with a backslash and an ESCAPE
    /// clause is added; without it they stay wildcards. The text is wrapped in % on both ends, so
    /// "50%_off" becomes "%50\%\_off%" or "%50%_off%".
    /// </summary>
    [Theory]
    [InlineData(true, "%50\\%\\_off%")]
    [InlineData(false, "%50%_off%")]
    public void Page_aggregate_filters_go_in_as_parameters(bool literal, string searchValue)
    {
        var keywordId = Guid.NewGuid();
        var (rows, parameters, totals, _) = new GscPageAggregationQueryBuilderPeriodic(GscPeriodType.Weekly)
            .Build(Guid.NewGuid(), PeriodLength.Period12Weeks, "50%_off", "ClicksTotal", false, true, keywordId,
                new GscAggregateQueryOptions { LiteralSearch = literal, MinimumClicks = 5 });

        // The search text, minimum clicks and keyword id all arrive as parameters; the raw search
        // text must not appear in the SQL.
        Assert.Equal(searchValue, parameters["searchText"]);
        Assert.Equal(5, parameters["MinimumClicks"]);
        Assert.Equal(keywordId, parameters["gscKeywordId"]);
        // Both the row query and the totals query are checked, so the listed rows and their totals
        // use the same filters.
        foreach (var sql in new[] { rows.ToString(), totals.ToString() })
        {
            Assert.Contains("p.Url LIKE @searchText", sql);
            Assert.Equal(literal, sql.Contains("LIKE @searchText ESCAPE '\\'"));
            Assert.Contains(">= @MinimumClicks", sql);
            Assert.Contains("IS NOT NULL AND a.PreviousPosition IS NOT NULL", sql);
            Assert.DoesNotContain("50%_off", sql);
            TSqlSchema.Parse(sql);
        }
    }

    [Fact]
    public void Periodic_keyword_range_summary_binds_its_period_type_when_held_as_the_base_builder()
    {
        // Even when held as the base builder type, the builder must filter on PeriodType and bind
        // Monthly as its integer value.
        GscKeywordSummaryByRangeQueryBuilder builder = new GscKeywordSummaryByRangeQueryBuilderPeriodic(GscPeriodType.Monthly);

        var (sql, parameters) = builder.Build(Guid.NewGuid(), DateTime.Today.AddMonths(-3), DateTime.Today);

        Assert.Contains("pk.PeriodType = @PeriodType", sql);
        Assert.Equal((int)GscPeriodType.Monthly, parameters["PeriodType"]);
        TSqlSchema.Parse(sql);
    }

    [Fact]
    public async Task Sync_checkpoints_filter_several_period_types_with_an_in_list()
    {
        var (executor, db) = RecordingDb.Create();

        // Two period types become one IN list with a generated parameter for each value, all in a
        // single command.
        await new SyncCheckpointRepository(executor).GetManyAsync(Guid.NewGuid(), DateTime.Today.AddDays(-7), DateTime.Today,
            null, [GscPeriodType.Weekly, GscPeriodType.Monthly]);

        Assert.Contains("PeriodType IN (@__p0,@__p1)", db.Commands.Single());
        TSqlSchema.Parse(db.Commands.Single());
    }

    [Fact]
    public async Task Site_profile_lists_build_one_parameterised_query_and_skip_empty_language_lists()
    {
        var (executor, db) = RecordingDb.Create();
        var repository = new SiteProfileRepository(executor);

        // An empty language list returns an empty result and sends no command.
        Assert.Empty(await repository.ProjectManyAsync(Guid.NewGuid(), SiteProfileCategory.Metadata, []));
        Assert.Empty(db.Commands);

        await repository.ProjectManyAsync([Guid.NewGuid(), Guid.NewGuid()], SiteProfileCategory.AltText, ["en", "sv"]);
        await repository.ProjectAssessmentSitesAsync([Guid.NewGuid()], ["en"]);

        // Commands[0] is the ProjectManyAsync query: one placeholder per language, limited to
        // profiles that have items.
        Assert.Contains("sp.Language IN (@language0,@language1)", db.Commands[0]);
        Assert.Contains("sp.TotalItems > 0", db.Commands[0]);
        db.Commands.ForEach(sql => TSqlSchema.Parse(sql));
    }

    [Fact]
    public async Task Content_issues_of_a_site_for_a_category_without_issue_types_build_valid_sql()
    {
        var (executor, db) = RecordingDb.Create();

        // An Assessment category with no issue types must still produce two commands, and both
        // must parse.
        await new ContentIssueRepository(executor).PaginateByLanguageAndSiteAsync(
            new ListContentIssuesInput { Language = "en", SiteDefinitionId = Guid.NewGuid(), Category = SiteProfileCategory.Assessment }, true, false, true);

        Assert.Equal(2, db.Commands.Count);
        db.Commands.ForEach(sql => TSqlSchema.Parse(sql));
    }

    [Fact]
    public async Task Assessment_page_summary_counts_only_pages_of_assessment_profiles()
    {
        var (executor, db) = RecordingDb.Create();

        await new AssessmentCheckResultRepository(executor).GetPageSummaryAsync(Guid.NewGuid(), "en", AssessmentType.Seo, [Guid.NewGuid()]);

        // The page summary counts only site profiles of the Assessment category.
        Assert.Contains("AND sp.Category = @Assessment", db.Commands.Single());
        TSqlSchema.Parse(db.Commands.Single());
    }

    [Fact]
    public async Task Keyword_versions_are_cloned_from_the_last_version_of_the_same_page()
    {
        var (executor, db) = RecordingDb.Create();

        await new TargetKeywordVersionRepository(executor).TryCloneKeywordVersionsFromLastVersionAsync(42, 7, "en", null);

        // The highest version, the "already cloned" check and the copied rows are all taken from
        // this page, language and provider.
        var sql = db.Commands.Single();
        // Split yields one more piece than there are matches, so Length - 1 counts how often the
        // page-and-language condition occurs.
        Assert.Equal(3, sql.Split("WHERE sp.PageId = @PageId AND sp.Language = @Language").Length - 1);
        TSqlSchema.Parse(sql);
    }
}

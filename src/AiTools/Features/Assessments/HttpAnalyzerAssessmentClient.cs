/*
 * Talks to the external analyzer service over HTTP. It reads the latest assessments (as a list or
 * paged), one page's latest result, score history, rule results, rule summaries and affected
 * pages, and it deletes a page's results. Each public method first cleans its inputs by dropping
 * empty GUIDs and duplicates and blanking whitespace strings. It then returns an empty result
 * without any HTTP call when nothing is left to ask for, or when the type is Search. Requests go
 * through BuildQuery, which always adds uiLanguage, and then through PostAsync or GetAsync to
 * SendAsync, or to SendNoContentAsync for deletes. Failures are logged as warnings and rethrown;
 * cancellation passes through unlogged.
 */
using System.Net;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Services;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal sealed class HttpAnalyzerAssessmentClient : ApiServiceBase, IAnalyzerAssessmentClient, IPagedAnalyzerAssessmentClient
{
	/// <summary>
	/// Used only by the two send helpers, to log failed analyzer calls before rethrowing.
	/// </summary>
	private ILogger<HttpAnalyzerAssessmentClient> _logger;
	public HttpAnalyzerAssessmentClient(DorvatixOptions options, AiAssistantHttpClientFactory httpClientFactory, ILocalizationService localizationService, ILogger<HttpAnalyzerAssessmentClient> logger)
		: base(options, httpClientFactory, localizationService)
	{
		_logger = logger;
	}

	public async Task<IReadOnlyCollection<AnalyzerAssessmentListItem>> ListLatestAsync(IEnumerable<Guid> siteProfileIds, IEnumerable<Guid> siteDefinitionIds = null, AssessmentType? assessmentType = null, string language = null, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Empty GUIDs and repeats are dropped before deciding whether there is anything to query.
		Guid[] profileIds = siteProfileIds.Where((Guid id) => id != Guid.Empty).Distinct().ToArray();
		Guid[] definitionIds = (siteDefinitionIds?.Where((Guid id) => id != Guid.Empty).Distinct().ToArray() ?? Array.Empty<Guid>());
		// Search assessments are never requested from the analyzer, so they always yield an empty
		// list, as does having no usable profile or definition id.
		if ((profileIds.Length == 0 && definitionIds.Length == 0) || assessmentType == AssessmentType.Search)
		{
			return Array.Empty<AnalyzerAssessmentListItem>();
		}
		string path = BuildQuery("/api/Result");
		var request = new
		{
			SiteProfileIds = ToIdentifiers(profileIds),
			SiteDefinitionIds = ToIdentifiers(definitionIds),
			AssessmentType = ToAssessmentTypeValue(assessmentType),
			Language = ((!string.IsNullOrWhiteSpace(language)) ? language : null)
		};
		IReadOnlyCollection<AnalyzerAssessmentListItem> assessments = await PostAsync<IReadOnlyCollection<AnalyzerAssessmentListItem>>(path, request, cancellationToken);
		return assessments ?? Array.Empty<AnalyzerAssessmentListItem>();
	}

	public async Task<PagedAnalyzerAssessmentResult> ListLatestPageAsync(IEnumerable<AnalyzerPageScope> scopes, AssessmentType assessmentType, string searchText, string sortBy, bool sortDesc, int page, int itemsPerPage, IEnumerable<Guid> siteNameMatchSiteDefinitionIds, IEnumerable<Guid> siteNameOrderSiteDefinitionIds, CancellationToken cancellationToken = default(CancellationToken))
	{
		// A scope is kept only with a non-empty site id and a non-blank language, and the language
		// is trimmed. Duplicates are matched on "id:language" without regard to case, keeping the
		// first; for example ("A","en") and ("A"," EN") collapse to one scope.
		var pageScopes = scopes.Where((AnalyzerPageScope scope) => scope.SiteDefinitionId != Guid.Empty && !string.IsNullOrWhiteSpace(scope.Language)).Select((AnalyzerPageScope scope) => new
			{
				SiteDefinitionId = scope.SiteDefinitionId.ToString("D"),
				Language = scope.Language.Trim()
			}).DistinctBy(scope => scope.SiteDefinitionId + ":" + scope.Language, StringComparer.OrdinalIgnoreCase)
			.ToArray();
		if (pageScopes.Length == 0 || assessmentType == AssessmentType.Search)
		{
			return new PagedAnalyzerAssessmentResult();
		}
		// Page is clamped to at least 1, and itemsPerPage falls back to 10 when it is zero or
		// negative. The type name is lowercased here directly, which gives the same text as
		// ToAssessmentTypeValue because Search was rejected above.
		var request = new
		{
			Scopes = pageScopes,
			AssessmentType = assessmentType.ToString().ToLowerInvariant(),
			SearchText = string.IsNullOrWhiteSpace(searchText) ? null : searchText,
			SortBy = string.IsNullOrWhiteSpace(sortBy) ? null : sortBy,
			SortDesc = sortDesc,
			Page = Math.Max(1, page),
			ItemsPerPage = ((itemsPerPage > 0) ? itemsPerPage : 10),
			SiteNameMatchSiteDefinitionIds = ToIdentifiers(siteNameMatchSiteDefinitionIds),
			SiteNameOrderSiteDefinitionIds = ToIdentifiers(siteNameOrderSiteDefinitionIds)
		};
		string path = BuildQuery("/api/Result/pages");
		PagedAnalyzerAssessmentResult pageResult = await PostAsync<PagedAnalyzerAssessmentResult>(path, request, cancellationToken);
		return pageResult ?? new PagedAnalyzerAssessmentResult();
	}

	/// <summary>
	/// Turns GUIDs into hyphenated "D" strings, dropping empty ones and repeats, so request id
	/// lists never carry Guid.Empty.
	/// </summary>
	private static string[] ToIdentifiers(IEnumerable<Guid> ids)
	{
		return (from id in ids
			where id != Guid.Empty
			select id).Distinct().Select((Guid id) => id.ToString("D"))
			.ToArray();
	}

	/// <summary>
	/// Returns null, not an exception, both for invalid input and when the analyzer answers 404,
	/// because allowNotFound is set.
	/// </summary>
	public Task<AnalyzerAssessmentResult> GetLatestAsync(Guid issuePageId, AssessmentType assessmentType, CancellationToken cancellationToken = default(CancellationToken))
	{
		if (issuePageId == Guid.Empty || assessmentType == AssessmentType.Search)
		{
			return Task.FromResult<AnalyzerAssessmentResult>(null);
		}
		string path = BuildQuery("/api/Result/latest", CreateParameter("issuePageId", issuePageId.ToString("D")).Concat(CreateAssessmentTypeParameter(assessmentType)));
		return GetAsync<AnalyzerAssessmentResult>(path, cancellationToken, allowNotFound: true);
	}

	public Task DeleteByIssuePageIdAsync(Guid issuePageId, Guid siteDefinitionId, string language, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Any missing identifier makes the delete a silent no-op rather than an error.
		if (issuePageId == Guid.Empty || siteDefinitionId == Guid.Empty || string.IsNullOrWhiteSpace(language))
		{
			return Task.CompletedTask;
		}
		// The page id goes into the path segment, escaped; the site definition and trimmed
		// language go in the query. For example:
		// /api/Result/issue-page/{id}?siteDefinitionId=…&language=en&uiLanguage=….
		string path = BuildQuery("/api/Result/issue-page/" + Uri.EscapeDataString(issuePageId.ToString("D")), CreateParameter("siteDefinitionId", siteDefinitionId.ToString("D")).Concat(CreateParameter("language", language.Trim())));
		return SendNoContentAsync(path, (HttpClient client) => client.DeleteAsync(path, cancellationToken), cancellationToken);
	}

	public async Task<IReadOnlyCollection<AnalyzerScoreHistoryPoint>> GetScoreHistoryAsync(Guid issuePageId, AssessmentType assessmentType, CancellationToken cancellationToken = default(CancellationToken))
	{
		if (issuePageId == Guid.Empty || assessmentType == AssessmentType.Search)
		{
			return Array.Empty<AnalyzerScoreHistoryPoint>();
		}
		// Unlike GetLatestAsync, a 404 here is not tolerated and surfaces as an exception from
		// SendAsync.
		string path = BuildQuery("/api/Result/score-history", CreateParameter("issuePageId", issuePageId.ToString("D")).Concat(CreateAssessmentTypeParameter(assessmentType)));
		IReadOnlyCollection<AnalyzerScoreHistoryPoint> history = await GetAsync<IReadOnlyCollection<AnalyzerScoreHistoryPoint>>(path, cancellationToken);
		return history ?? Array.Empty<AnalyzerScoreHistoryPoint>();
	}

	public async Task<IReadOnlyCollection<AnalyzerRuleResult>> GetRuleResultsAsync(IEnumerable<Guid> siteProfileIds, IEnumerable<Guid> siteDefinitionIds, AssessmentType? assessmentType, AssessmentRuleResultScope scope, string language = null, CancellationToken cancellationToken = default(CancellationToken))
	{
		// BuildRulePayload returns null when the inputs cannot form a valid query;
		// GetRuleSummaryAsync uses the same check.
		object payload = BuildRulePayload(siteProfileIds, siteDefinitionIds, assessmentType, scope, language);
		if (payload == null)
		{
			return Array.Empty<AnalyzerRuleResult>();
		}
		string path = BuildQuery("/api/Result/rules");
		IReadOnlyCollection<AnalyzerRuleResult> results = await PostAsync<IReadOnlyCollection<AnalyzerRuleResult>>(path, payload, cancellationToken);
		return results ?? Array.Empty<AnalyzerRuleResult>();
	}

	public async Task<AnalyzerRuleSummary> GetRuleSummaryAsync(IEnumerable<Guid> siteProfileIds, IEnumerable<Guid> siteDefinitionIds, AssessmentType? assessmentType, AssessmentRuleResultScope scope, string language = null, CancellationToken cancellationToken = default(CancellationToken))
	{
		object payload = BuildRulePayload(siteProfileIds, siteDefinitionIds, assessmentType, scope, language);
		if (payload == null)
		{
			return new AnalyzerRuleSummary();
		}
		string path = BuildQuery("/api/Result/rules/summary");
		AnalyzerRuleSummary summary = await PostAsync<AnalyzerRuleSummary>(path, payload, cancellationToken);
		return summary ?? new AnalyzerRuleSummary();
	}

	public async Task<IReadOnlyCollection<AnalyzerAffectedPage>> GetAffectedPagesAsync(IEnumerable<Guid> siteProfileIds, Guid assessmentRuleId, AssessmentType assessmentType, AssessmentRuleResultScope scope, string language = null, CancellationToken cancellationToken = default(CancellationToken))
	{
		Guid[] profileIds = siteProfileIds.Where((Guid id) => id != Guid.Empty).Distinct().ToArray();
		// Affected pages exist only for page scope. Site scope, no profiles, an empty rule id or
		// Search return empty before any call. Because Site scope is rejected here, the request
		// always carries scope "page".
		if (scope == AssessmentRuleResultScope.Site || profileIds.Length == 0 || assessmentRuleId == Guid.Empty || assessmentType == AssessmentType.Search)
		{
			return Array.Empty<AnalyzerAffectedPage>();
		}
		string path = BuildQuery("/api/Result/rules/affected-pages");
		var request = new
		{
			SiteProfileIds = ToIdentifiers(profileIds),
			RuleId = assessmentRuleId.ToString("D"),
			AssessmentType = ToAssessmentTypeValue(assessmentType),
			Scope = (scope == AssessmentRuleResultScope.Site) ? "site" : "page",
			Language = ((!string.IsNullOrWhiteSpace(language)) ? language : null)
		};
		IReadOnlyCollection<AnalyzerAffectedPage> affectedPages = await PostAsync<IReadOnlyCollection<AnalyzerAffectedPage>>(path, request, cancellationToken);
		return affectedPages ?? Array.Empty<AnalyzerAffectedPage>();
	}

	private Task<T> GetAsync<T>(string path, CancellationToken cancellationToken, bool allowNotFound = false)
	{
		return SendAsync<T>(path, (HttpClient client) => client.GetAsync(path, cancellationToken), cancellationToken, allowNotFound);
	}

	private Task<T> PostAsync<T>(string path, object payload, CancellationToken cancellationToken)
	{
		// The JSON content is disposed inside the lambda, after PostAsync has finished sending it.
		return SendAsync<T>(path, async (HttpClient client) =>
		{
			using HttpContent content = payload.CreateJsonContent();
			return await client.PostAsync(path, content, cancellationToken);
		}, cancellationToken);
	}

	/// <summary>
	/// Used for calls with no body to read. A non-success status throws from
	/// EnsureSuccessStatusCode, is logged with the path, and is rethrown to the caller.
	/// </summary>
	private async Task SendNoContentAsync(string path, Func<HttpClient, Task<HttpResponseMessage>> send, CancellationToken cancellationToken)
	{
		try
		{
			using HttpClient client = GetAnalyzerHttpClient();
			using HttpResponseMessage httpResponseMessage = await send(client);
			httpResponseMessage.EnsureSuccessStatusCode();
		}
		catch (OperationCanceledException)
		{
			throw;
		}
		catch (Exception exception)
		{
			_logger.LogWarning(exception, "Failed to update assessment data in Analyzer for {Path}.", new object[1] { path });
			throw;
		}
	}

	/// <summary>
	/// Gets a client from the base class for this one request and disposes it with the response.
	/// With allowNotFound, a 404 yields default(T). Any other non-success status throws. A body
	/// that deserializes to null raises InvalidOperationException, which the general catch then
	/// logs and rethrows.
	/// </summary>
	private async Task<T> SendAsync<T>(string path, Func<HttpClient, Task<HttpResponseMessage>> send, CancellationToken cancellationToken, bool allowNotFound = false)
	{
		try
		{
			using HttpClient client = GetAnalyzerHttpClient();
			using HttpResponseMessage response = await send(client);
			if (allowNotFound && response.StatusCode == HttpStatusCode.NotFound)
			{
				return default(T);
			}
			response.EnsureSuccessStatusCode();
			T result = UnifiedJsonSerializer.Deserialize<T>(await response.Content.ReadAsStringAsync(cancellationToken));
			if (result == null)
			{
				throw new InvalidOperationException("Analyzer returned an empty assessment response for " + path + ".");
			}
			return result;
		}
		catch (OperationCanceledException)
		{
			throw;
		}
		catch (Exception exception)
		{
			_logger.LogWarning(exception, "Failed to load assessment data from Analyzer for {Path}.", new object[1] { path });
			throw;
		}
	}

	/// <summary>
	/// Site definitions are always required. Site profiles are required only for page scope, and
	/// for site scope they are sent as an empty list. For example, site scope with profiles [P] and
	/// definitions [D] sends SiteProfileIds [] and SiteDefinitionIds ["D"].
	/// </summary>
	private static object BuildRulePayload(IEnumerable<Guid> siteProfileIds, IEnumerable<Guid> siteDefinitionIds, AssessmentType? assessmentType, AssessmentRuleResultScope scope, string language)
	{
		Guid[] profileIds = siteProfileIds.Where((Guid id) => id != Guid.Empty).Distinct().ToArray();
		Guid[] definitionIds = siteDefinitionIds.Where((Guid id) => id != Guid.Empty).Distinct().ToArray();
		if (definitionIds.Length == 0 || (scope != AssessmentRuleResultScope.Site && profileIds.Length == 0) || assessmentType == AssessmentType.Search)
		{
			return null;
		}
		return new
		{
			SiteProfileIds = (scope == AssessmentRuleResultScope.Site) ? Array.Empty<string>() : ToIdentifiers(profileIds),
			SiteDefinitionIds = ToIdentifiers(definitionIds),
			AssessmentType = ToAssessmentTypeValue(assessmentType),
			Scope = (scope == AssessmentRuleResultScope.Site) ? "site" : "page",
			Language = ((!string.IsNullOrWhiteSpace(language)) ? language : null)
		};
	}

	/// <summary>
	/// A null type and Search both map to null, so that parameter or field is omitted or sent
	/// empty. Any other type becomes its enum member name in lower case.
	/// </summary>
	private static string ToAssessmentTypeValue(AssessmentType? assessmentType)
	{
		if (!assessmentType.HasValue || assessmentType.Value == AssessmentType.Search)
		{
			return null;
		}
		return assessmentType.Value.ToString().ToLowerInvariant();
	}

	private static IEnumerable<(string Key, string Value)> CreateAssessmentTypeParameter(AssessmentType? assessmentType)
	{
		return CreateParameter("assessmentType", ToAssessmentTypeValue(assessmentType));
	}

	/// <summary>
	/// A blank value produces no parameter at all, which is how optional query values drop out of
	/// the URL.
	/// </summary>
	private static IEnumerable<(string Key, string Value)> CreateParameter(string key, string value)
	{
		if (!string.IsNullOrWhiteSpace(value))
		{
			return [(key, value)];
		}
		return Array.Empty<(string, string)>();
	}

	/// <summary>
	/// Appends uiLanguage from the localization service to the given parameters, skips blank
	/// values, escapes keys and values, and joins them with "&amp;". If nothing remains, the path
	/// comes back without a "?"; otherwise it becomes, for example,
	/// /api/Result/latest?issuePageId=…&amp;assessmentType=…&amp;uiLanguage=….
	/// </summary>
	private string BuildQuery(string path, params IEnumerable<(string Key, string Value)> parameters)
	{
		string query = string.Join("&", (from parameter in parameters.Concat(CreateParameter("uiLanguage", LocalizationService.GetUiLanguage()))
			where !string.IsNullOrWhiteSpace(parameter.Value)
			select Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value)).ToArray());
		if (string.IsNullOrEmpty(query))
		{
			return path;
		}
		return path + "?" + query;
	}
}

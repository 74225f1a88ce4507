// Stand-in for Google's Ads REST server ({version}/customers...), which the add-on's
// GoogleAdsRestClient calls (Dorvatix:GoogleAdsApi:BaseUrl points it here). Answers come from
// Data/google-ads.json: customers (managers list their direct clients), campaigns, ad groups and
// keywords with clicks per day (index = days ago), and keyword-planner figures per keyword text.
// googleAds:search reads a plain subset of GAQL (SELECT fields FROM resource [WHERE a AND b ...]
// [ORDER BY field [ASC|DESC]] [LIMIT n]) over customer, customer_client, campaign, keyword_view and
// language_constant, groups rows by the selected non-metric fields and pages them by pageToken.
// Every call needs a Bearer token and the developer token the integration stand-in hands out;
// failures use Google's error shape ({error:{code,message,status,details:[{errors:[{errorCode}]}]}}).
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class GoogleAdsEndpoints
{
    private sealed record Keyword(string CriterionId, string Text, string Status, int QualityScore, long CpcMicros, double Ctr, int[] Clicks);
    private sealed record AdGroup(string Id, string Name, List<Keyword> Keywords);
    private sealed record Campaign(string Id, string Name, string Status, List<AdGroup> AdGroups);
    private sealed record Customer(string Id, string Name, bool Manager, string Status, string CurrencyCode, bool Accessible, List<string>? Clients, List<Campaign>? Campaigns);
    private sealed record LanguageConstant(long Id, string Code, string Name, bool Targetable);
    private sealed record PlannerKeyword(string Text, List<string> CloseVariants, int BaseYear, long MonthlySearches, double YearlyGrowth, double[] Seasonality,
        string Competition, long CompetitionIndex, long LowTopOfPageBidMicros, long HighTopOfPageBidMicros, long AverageCpcMicros, Dictionary<string, double>? LanguageShare);
    private sealed record AdsData(int PageSize, List<LanguageConstant> LanguageConstants, List<Customer> Customers, List<PlannerKeyword> KeywordPlanner);
    private sealed record SearchRequest(string? Query, string? PageToken);
    private sealed record Condition(string Field, string Operator, List<string> Values);

    private sealed class GoogleAdsError(int status, string category, string code, string message) : Exception(message)
    {
        public IResult ToResult() => Results.Json(new
        {
            error = new
            {
                code = status,
                message = Message,
                status = status switch { 401 => "UNAUTHENTICATED", 403 => "PERMISSION_DENIED", 404 => "NOT_FOUND", _ => "INVALID_ARGUMENT" },
                details = new[] { new { requestId = Guid.NewGuid().ToString("N"), errors = new[] { new { errorCode = new Dictionary<string, string> { [category] = code }, message = Message } } } }
            }
        }, statusCode: status);
    }

    private static readonly string[] Months = CultureInfo.InvariantCulture.DateTimeFormat.MonthNames[..12].Select(x => x.ToUpperInvariant()).ToArray();

    public static void MapGoogleAds(this WebApplication app)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Data", "google-ads.json");
        var data = JsonSerializer.Deserialize<AdsData>(File.ReadAllText(path), JsonSerializerOptions.Web)!;
        var developerToken = app.Configuration["IntegrationApi:GoogleAdsDeveloperToken"] ?? "stand-in-developer-token";

        // Google's paths carry a colon after the last segment, so the version and the method are read from the path.
        app.MapMethods("/{version:regex(^v\\d+$)}/{**rest}", ["GET", "POST"], async (string version, string? rest, HttpContext context) =>
        {
            context.Response.Headers["request-id"] = Guid.NewGuid().ToString("N");
            try
            {
                CheckCredentials(context.Request, developerToken);
                rest = rest is not null && rest.StartsWith("customers", StringComparison.Ordinal) ? rest["customers".Length..] : "?" + rest;
                if (rest == ":listAccessibleCustomers" && HttpMethods.IsGet(context.Request.Method))
                {
                    return Results.Json(new { resourceNames = data.Customers.Where(x => x.Accessible).Select(x => $"customers/{x.Id}") });
                }

                var slash = rest.StartsWith('/') ? rest[1..] : null;
                if (slash?.Split('/', 2) is [var customerId, "googleAds:search"] && HttpMethods.IsPost(context.Request.Method))
                {
                    var customer = Authorize(data, customerId, context.Request.Headers["login-customer-id"]);
                    var body = await context.Request.ReadFromJsonAsync<SearchRequest>(JsonSerializerOptions.Web);
                    return Results.Json(Search(data, customer, body?.Query ?? string.Empty, body?.PageToken));
                }

                if (slash?.Split(':', 2) is [var id, "generateKeywordHistoricalMetrics"] && HttpMethods.IsPost(context.Request.Method))
                {
                    Authorize(data, id, context.Request.Headers["login-customer-id"]);
                    var body = await context.Request.ReadFromJsonAsync<JsonElement>(JsonSerializerOptions.Web);
                    return Results.Json(HistoricalMetrics(data, body));
                }

                return new GoogleAdsError(404, "requestError", "UNKNOWN", $"Method not found: {version}/customers{rest}").ToResult();
            }
            catch (GoogleAdsError error)
            {
                return error.ToResult();
            }
        });
    }

    private static void CheckCredentials(HttpRequest request, string developerToken)
    {
        var authorization = request.Headers.Authorization.ToString();
        // Any non-empty Bearer value passes here, unlike Google Ads, which checks that the OAuth
        // access token is valid and belongs to a user with access.
        if (!authorization.StartsWith("Bearer ", StringComparison.Ordinal) || authorization.Length <= 7)
        {
            throw new GoogleAdsError(401, "authenticationError", "OAUTH_TOKEN_HEADER_INVALID", "Request is missing a Bearer access token.");
        }

        var token = request.Headers["developer-token"].ToString();
        if (string.IsNullOrWhiteSpace(token))
        {
            throw new GoogleAdsError(401, "authenticationError", "DEVELOPER_TOKEN_NOT_PROVIDED", "The developer-token header is missing.");
        }

        if (token != developerToken)
        {
            throw new GoogleAdsError(403, "authorizationError", "DEVELOPER_TOKEN_NOT_APPROVED", "The developer token is not approved.");
        }
    }

    /// <summary>A customer is reachable when it is accessible itself, or is the login customer or lies below it.</summary>
    private static Customer Authorize(AdsData data, string customerId, string? loginCustomerId)
    {
        var customer = Find(data, customerId)
            ?? throw new GoogleAdsError(403, "authorizationError", "CUSTOMER_NOT_ENABLED", $"Customer {customerId} does not exist.");
        var login = string.IsNullOrWhiteSpace(loginCustomerId) ? null : Find(data, loginCustomerId)
            ?? throw new GoogleAdsError(403, "authorizationError", "USER_PERMISSION_DENIED", $"Login customer {loginCustomerId} does not exist.");
        bool reachable = login is null ? customer.Accessible : login.Accessible && (login.Id == customer.Id || Below(data, login, customer.Id, []));
        return reachable ? customer
            : throw new GoogleAdsError(403, "authorizationError", "USER_PERMISSION_DENIED", $"The caller has no access to customer {customerId}.");
    }

    private static Customer? Find(AdsData data, string id) => data.Customers.FirstOrDefault(x => x.Id == id.Replace("-", string.Empty));

    private static bool Below(AdsData data, Customer manager, string id, HashSet<string> seen)
        => seen.Add(manager.Id) && (manager.Clients ?? []).Any(x => x == id || (Find(data, x) is { } child && Below(data, child, id, seen)));

    private static object Search(AdsData data, Customer customer, string query, string? pageToken)
    {
        var (select, from, conditions, orderBy, descending, limit) = Parse(query);
        var rows = Rows(data, customer, from, conditions).ToList();
        foreach (var field in select.Concat(conditions.Select(x => x.Field)).Append(orderBy).OfType<string>())
        {
            if (rows.Count > 0 && !rows[0].ContainsKey(field) || rows.Count == 0 && !KnownField(data, customer, from, field))
            {
                throw new GoogleAdsError(400, "queryError", "UNRECOGNIZED_FIELD", $"Unrecognized field in the query: '{field}'.");
            }
        }

        rows = rows.Where(row => conditions.All(c => Matches(row[c.Field], c))).ToList();

        // Rows are summed over the selected non-metric fields, so a date range without segments.date gives one row per resource.
        var keys = select.Where(x => !x.StartsWith("metrics.", StringComparison.Ordinal)).ToList();
        var grouped = rows.GroupBy(row => string.Join("\u0001", keys.Select(k => Convert.ToString(row[k], CultureInfo.InvariantCulture))))
            .Select(group => select.ToDictionary(field => field, field => field.StartsWith("metrics.", StringComparison.Ordinal) ? Sum(group.Select(r => r[field]), field) : group.First()[field]))
            .ToList();
        if (orderBy is not null)
        {
            grouped = (descending ? grouped.OrderByDescending(x => x[orderBy], ValueComparer.Instance) : grouped.OrderBy(x => x[orderBy], ValueComparer.Instance)).ToList();
        }

        if (limit is not null)
        {
            grouped = grouped.Take(limit.Value).ToList();
        }

        int offset = 0;
        if (!string.IsNullOrEmpty(pageToken))
        {
            var buffer = new byte[pageToken.Length];
            var parts = Convert.TryFromBase64String(pageToken, buffer, out var length) ? Encoding.UTF8.GetString(buffer, 0, length).Split(':', 2) : [];
            if (parts.Length != 2 || !int.TryParse(parts[0], out offset) || parts[1] != Hash(query))
            {
                throw new GoogleAdsError(400, "requestError", "INVALID_PAGE_TOKEN", "Page token is invalid.");
            }
        }

        // The page size comes from the data file, whereas Google Ads sets the search page size
        // itself.
        var page = grouped.Skip(offset).Take(data.PageSize).Select(ToJson).ToList();
        int next = offset + page.Count;
        return new
        {
            results = page,
            nextPageToken = next < grouped.Count ? Convert.ToBase64String(Encoding.UTF8.GetBytes($"{next}:{Hash(query)}")) : null,
            fieldMask = string.Join(",", select.Select(Camel))
        };
    }

    private static string Hash(string query) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(query)))[..16];

    private static bool KnownField(AdsData data, Customer customer, string from, string field)
    {
        // With no rows the field names are taken from a sample row of the resource built with an empty customer.
        var sample = new Customer("0", "", false, "ENABLED", "", false, [], [new Campaign("0", "", "ENABLED", [new AdGroup("0", "", [new Keyword("0", "", "ENABLED", 0, 0, 1, [0])])])]);
        return Rows(new AdsData(data.PageSize, [new LanguageConstant(0, "", "", true)], [sample], []), sample with { Clients = [] }, from, [])
            .FirstOrDefault()?.ContainsKey(field) ?? false;
    }

    private static IEnumerable<Dictionary<string, object?>> Rows(AdsData data, Customer customer, string from, List<Condition> conditions)
    {
        Dictionary<string, object?> CustomerFields(Customer c) => new()
        {
            ["customer.id"] = long.Parse(c.Id), ["customer.resource_name"] = $"customers/{c.Id}", ["customer.descriptive_name"] = c.Name,
            ["customer.manager"] = c.Manager, ["customer.status"] = c.Status, ["customer.currency_code"] = c.CurrencyCode
        };

        switch (from)
        {
            case "customer":
                yield return CustomerFields(customer);
                break;
            case "customer_client":
                // Only the customer itself (level 0) and its direct clients (level 1) are listed,
                // whereas Google Ads' customer_client lists the clients at every level below the
                // manager.
                foreach (var (client, level) in new[] { (customer, 0) }.Concat((customer.Clients ?? []).Select(id => (Find(data, id)!, 1))))
                {
                    var row = CustomerFields(customer);
                    row["customer_client.client_customer"] = $"customers/{client.Id}";
                    row["customer_client.resource_name"] = $"customers/{customer.Id}/customerClients/{client.Id}";
                    row["customer_client.id"] = long.Parse(client.Id);
                    row["customer_client.descriptive_name"] = client.Name;
                    row["customer_client.manager"] = client.Manager;
                    row["customer_client.status"] = client.Status;
                    row["customer_client.currency_code"] = client.CurrencyCode;
                    row["customer_client.level"] = (long)level;
                    yield return row;
                }

                break;
            case "language_constant":
                foreach (var language in data.LanguageConstants)
                {
                    yield return new()
                    {
                        ["language_constant.resource_name"] = $"languageConstants/{language.Id}", ["language_constant.id"] = language.Id,
                        ["language_constant.code"] = language.Code, ["language_constant.name"] = language.Name, ["language_constant.targetable"] = language.Targetable
                    };
                }

                break;
            case "campaign" or "keyword_view":
                // One row per keyword per day that has data; the dates are limited by a BETWEEN or comparison on segments.date, if any.
                var today = DateTime.Today;
                // Selecting segments.date with no date condition in WHERE is accepted here and
                // covers every day in the data, whereas Google Ads requires a finite date range in
                // WHERE whenever segments.date is selected.
                foreach (var campaign in customer.Campaigns ?? [])
                foreach (var adGroup in campaign.AdGroups)
                foreach (var keyword in adGroup.Keywords)
                for (int daysAgo = 0; daysAgo < keyword.Clicks.Length; daysAgo++)
                {
                    var row = CustomerFields(customer);
                    row["campaign.id"] = long.Parse(campaign.Id);
                    row["campaign.resource_name"] = $"customers/{customer.Id}/campaigns/{campaign.Id}";
                    row["campaign.name"] = campaign.Name;
                    row["campaign.status"] = campaign.Status;
                    row["segments.date"] = today.AddDays(-daysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    long clicks = keyword.Clicks[daysAgo];
                    row["metrics.clicks"] = clicks;
                    row["metrics.impressions"] = (long)Math.Round(clicks / keyword.Ctr);
                    row["metrics.cost_micros"] = clicks * keyword.CpcMicros;
                    if (from == "keyword_view")
                    {
                        row["keyword_view.resource_name"] = $"customers/{customer.Id}/keywordViews/{adGroup.Id}~{keyword.CriterionId}";
                        row["ad_group.id"] = long.Parse(adGroup.Id);
                        row["ad_group.name"] = adGroup.Name;
                        row["ad_group_criterion.resource_name"] = $"customers/{customer.Id}/adGroupCriteria/{adGroup.Id}~{keyword.CriterionId}";
                        row["ad_group_criterion.criterion_id"] = long.Parse(keyword.CriterionId);
                        row["ad_group_criterion.keyword.text"] = keyword.Text;
                        row["ad_group_criterion.status"] = keyword.Status;
                        row["metrics.historical_quality_score"] = (long)keyword.QualityScore;
                    }

                    yield return row;
                }

                break;
            default:
                throw new GoogleAdsError(400, "queryError", "INVALID_RESOURCE_NAME", $"Unknown resource in FROM: '{from}'.");
        }
    }

    private static object? Sum(IEnumerable<object?> values, string field)
    {
        var numbers = values.OfType<long>().ToList();
        // A score is an average over the rows it stands for; every other metric adds up.
        return numbers.Count == 0 ? null : field == "metrics.historical_quality_score" ? (long)Math.Round(numbers.Average()) : numbers.Sum();
    }

    private static bool Matches(object? value, Condition condition)
    {
        int Compare(string other) => ValueComparer.Instance.Compare(value, value switch
        {
            long => long.TryParse(other, out var l) ? l : (object)other,
            bool => bool.TryParse(other, out var b) ? b : (object)other,
            _ => other
        });

        // Only these operators are handled. Other GAQL operators that Google Ads accepts, such as
        // DURING, NOT LIKE, IS NULL, CONTAINS ANY and REGEXP_MATCH, fail here with a query error.
        return condition.Operator switch
        {
            "=" => Compare(condition.Values[0]) == 0,
            "!=" => Compare(condition.Values[0]) != 0,
            ">" => Compare(condition.Values[0]) > 0,
            ">=" => Compare(condition.Values[0]) >= 0,
            "<" => Compare(condition.Values[0]) < 0,
            "<=" => Compare(condition.Values[0]) <= 0,
            "BETWEEN" => Compare(condition.Values[0]) >= 0 && Compare(condition.Values[1]) <= 0,
            "IN" => condition.Values.Any(x => Compare(x) == 0),
            "NOT IN" => condition.Values.All(x => Compare(x) != 0),
            "LIKE" => value is string s && System.Text.RegularExpressions.Regex.IsMatch(s, "^" + System.Text.RegularExpressions.Regex.Escape(condition.Values[0]).Replace("%", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
            _ => throw new GoogleAdsError(400, "queryError", "INVALID_OPERATOR", $"Unsupported operator '{condition.Operator}'.")
        };
    }

    private sealed class ValueComparer : IComparer<object?>
    {
        public static readonly ValueComparer Instance = new();

        public int Compare(object? x, object? y) => (x, y) switch
        {
            (long a, long b) => a.CompareTo(b),
            (bool a, bool b) => a.CompareTo(b),
            _ => string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)
        };
    }

    private static (List<string> Select, string From, List<Condition> Where, string? OrderBy, bool Descending, int? Limit) Parse(string query)
    {
        var tokens = Tokenize(query);
        int i = 0;
        string Next() => i < tokens.Count ? tokens[i++] : throw new GoogleAdsError(400, "queryError", "UNEXPECTED_END_OF_QUERY", "The query ended early.");
        bool Keyword(string word) => i < tokens.Count && tokens[i].Equals(word, StringComparison.OrdinalIgnoreCase) && ++i > 0;
        void Expect(string word)
        {
            if (!Keyword(word)) throw new GoogleAdsError(400, "queryError", "UNEXPECTED_INPUT", $"Expected {word} at token {i}.");
        }

        Expect("SELECT");
        var select = new List<string> { Next() };
        while (Keyword(",")) select.Add(Next());
        Expect("FROM");
        var from = Next();
        var where = new List<Condition>();
        if (Keyword("WHERE"))
        {
            do
            {
                var field = Next();
                var op = Next().ToUpperInvariant();
                if (op == "NOT") op = "NOT " + Next().ToUpperInvariant();
                var values = new List<string>();
                if (op == "BETWEEN")
                {
                    values.Add(Value(Next()));
                    Expect("AND");
                    values.Add(Value(Next()));
                }
                else if (op.EndsWith("IN", StringComparison.Ordinal))
                {
                    Expect("(");
                    do values.Add(Value(Next())); while (Keyword(","));
                    Expect(")");
                }
                else values.Add(Value(Next()));

                where.Add(new Condition(field, op, values));
            }
            while (Keyword("AND"));
        }

        string? orderBy = null;
        bool descending = false;
        // Only one ORDER BY field is read. A second field after a comma, which GAQL allows, ends
        // in UNEXPECTED_INPUT, as does a trailing PARAMETERS clause.
        if (Keyword("ORDER"))
        {
            Expect("BY");
            orderBy = Next();
            descending = Keyword("DESC");
            Keyword("ASC");
        }

        int? limit = Keyword("LIMIT") ? int.Parse(Next(), CultureInfo.InvariantCulture) : null;
        if (i < tokens.Count) throw new GoogleAdsError(400, "queryError", "UNEXPECTED_INPUT", $"Unexpected '{tokens[i]}' in the query.");
        return (select, from, where, orderBy, descending, limit);
    }

    /// <summary>Quoted values keep a leading quote so Value can tell them from enum words and numbers.</summary>
    private static string Value(string token) => token.StartsWith('\u0002') ? token[1..] : token;

    private static List<string> Tokenize(string query)
    {
        var tokens = new List<string>();
        for (int i = 0; i < query.Length;)
        {
            char c = query[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c is '\'' or '"')
            {
                var text = new StringBuilder("\u0002");
                for (i++; i < query.Length && query[i] != c; i++)
                {
                    text.Append(query[i] == '\\' && i + 1 < query.Length ? query[++i] : query[i]);
                }

                if (i++ >= query.Length) throw new GoogleAdsError(400, "queryError", "UNEXPECTED_END_OF_QUERY", "A quoted value is not closed.");
                tokens.Add(text.ToString());
                continue;
            }

            if (c is ',' or '(' or ')') { tokens.Add(c.ToString()); i++; continue; }
            if (c is '=' or '!' or '<' or '>')
            {
                int start = i++;
                if (i < query.Length && query[i] == '=') i++;
                tokens.Add(query[start..i]);
                continue;
            }

            int begin = i;
            while (i < query.Length && !char.IsWhiteSpace(query[i]) && query[i] is not (',' or '(' or ')' or '=' or '!' or '<' or '>' or '\'' or '"')) i++;
            tokens.Add(query[begin..i]);
        }

        return tokens;
    }

    private static string Camel(string field) => string.Join(".", field.Split('.').Select(part =>
    {
        var words = part.Split('_');
        return words[0] + string.Concat(words.Skip(1).Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w[1..]));
    }));

    /// <summary>Builds Google's JSON row: nested camelCase objects, with int64 values written as strings.</summary>
    private static JsonObject ToJson(Dictionary<string, object?> row)
    {
        var json = new JsonObject();
        foreach (var (field, value) in row)
        {
            var parts = Camel(field).Split('.');
            var node = json;
            foreach (var part in parts[..^1])
            {
                node = (JsonObject)(node[part] ??= new JsonObject());
            }

            node[parts[^1]] = value switch
            {
                null => null,
                long l => JsonValue.Create(l.ToString(CultureInfo.InvariantCulture)),
                bool b => JsonValue.Create(b),
                _ => JsonValue.Create(Convert.ToString(value, CultureInfo.InvariantCulture))
            };
        }

        return json;
    }

    private static object HistoricalMetrics(AdsData data, JsonElement body)
    {
        var keywords = body.TryGetProperty("keywords", out var k) && k.ValueKind == JsonValueKind.Array
            ? k.EnumerateArray().Select(x => x.GetString() ?? string.Empty).Where(x => x.Length > 0).ToList()
            : [];
        if (keywords.Count == 0)
        {
            throw new GoogleAdsError(400, "keywordPlanIdeaError", "INVALID_KEYWORDS", "At least one keyword is required.");
        }

        string? language = body.TryGetProperty("language", out var l) && l.ValueKind == JsonValueKind.String ? l.GetString() : null;
        if (language is not null && !data.LanguageConstants.Any(x => $"languageConstants/{x.Id}" == language))
        {
            throw new GoogleAdsError(400, "requestError", "INVALID_RESOURCE_NAME", $"Unknown language '{language}'.");
        }

        var options = body.TryGetProperty("historicalMetricsOptions", out var o) ? o : default;
        bool includeAverageCpc = options.ValueKind == JsonValueKind.Object && options.TryGetProperty("includeAverageCpc", out var cpc) && cpc.ValueKind == JsonValueKind.True;
        // Without a range the last twelve whole months are used.
        var lastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
        var start = lastMonth.AddMonths(-11);
        var end = lastMonth;
        if (options.ValueKind == JsonValueKind.Object && options.TryGetProperty("yearMonthRange", out var range))
        {
            start = range.TryGetProperty("start", out var s) ? YearMonth(s) : start;
            end = range.TryGetProperty("end", out var e) ? YearMonth(e) : end;
            if (start > end) throw new GoogleAdsError(400, "keywordPlanIdeaError", "INVALID_YEAR_MONTH_RANGE", "The start month follows the end month.");
        }

        // Keywords that are close variants of one planner entry come back as one result.
        var results = new List<object>();
        foreach (var group in keywords.GroupBy(x => data.KeywordPlanner.FirstOrDefault(p => Same(p.Text, x) || p.CloseVariants.Any(v => Same(v, x)))?.Text ?? x.ToLowerInvariant(), StringComparer.OrdinalIgnoreCase))
        {
            var planned = data.KeywordPlanner.FirstOrDefault(p => Same(p.Text, group.Key));
            var asked = group.First();
            if (planned is null)
            {
                results.Add(new { text = asked });
                continue;
            }

            double share = language is null || planned.LanguageShare is null ? 1
                : planned.LanguageShare.TryGetValue(language["languageConstants/".Length..], out var f) ? f : 0;
            var volumes = new List<object>();
            var counts = new List<long>();
            for (var month = start; month <= end; month = month.AddMonths(1))
            {
                long searches = (long)Math.Round(planned.MonthlySearches * planned.Seasonality[month.Month - 1] * Math.Pow(1 + planned.YearlyGrowth, month.Year - planned.BaseYear) * share);
                counts.Add(searches);
                volumes.Add(new { month = Months[month.Month - 1], year = month.Year.ToString(CultureInfo.InvariantCulture), monthlySearches = searches.ToString(CultureInfo.InvariantCulture) });
            }

            long average = counts.Count == 0 ? 0 : (long)Math.Round(counts.Average());
            var metrics = new Dictionary<string, object?>
            {
                ["competition"] = share == 0 ? "UNSPECIFIED" : planned.Competition,
                ["monthlySearchVolumes"] = volumes,
                ["avgMonthlySearches"] = average.ToString(CultureInfo.InvariantCulture),
                ["competitionIndex"] = planned.CompetitionIndex.ToString(CultureInfo.InvariantCulture),
                ["lowTopOfPageBidMicros"] = planned.LowTopOfPageBidMicros.ToString(CultureInfo.InvariantCulture),
                ["highTopOfPageBidMicros"] = planned.HighTopOfPageBidMicros.ToString(CultureInfo.InvariantCulture)
            };
            if (includeAverageCpc)
            {
                metrics["averageCpcMicros"] = planned.AverageCpcMicros.ToString(CultureInfo.InvariantCulture);
            }

            // The text is the first keyword asked; the other asked keywords of the same entry are its close variants.
            var variants = group.Skip(1).Where(x => !Same(x, asked)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            results.Add(new { text = asked, closeVariants = variants, keywordMetrics = metrics });
        }

        return new { results, aggregateMetricResults = new { } };
    }

    private static bool Same(string a, string b) => string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    private static DateTime YearMonth(JsonElement value)
    {
        int year = value.TryGetProperty("year", out var y) && (y.ValueKind == JsonValueKind.Number ? y.TryGetInt32(out var n) : int.TryParse(y.GetString(), out n)) ? n : 0;
        int month = value.TryGetProperty("month", out var m) && m.ValueKind == JsonValueKind.String ? Array.IndexOf(Months, m.GetString()) + 1 : 0;
        return year > 0 && month > 0 ? new DateTime(year, month, 1)
            : throw new GoogleAdsError(400, "keywordPlanIdeaError", "INVALID_YEAR_MONTH_RANGE", $"Invalid year and month: {value}.");
    }
}

// Stand-in for Google's GA4 Data API servers: how a metric is worked out from the summed metric
// columns of the data file's rows. Counts and durations are sums; rates, averages and per-user or
// per-session metrics are computed from those sums; a metric expression ("a/b", "(a+b)*2") is
// evaluated on them. A metric the data file has no column for is 0.
using System.Globalization;

namespace Google.Analytics.Data.V1Beta;

internal static class MetricFormulas
{
    /// <summary>
    /// Rates and averages here divide sums taken over the data file's rows, so a user or session
    /// that appears in several rows counts more than once; the real servers count distinct users
    /// and sessions.
    /// </summary>
    private static readonly Dictionary<string, Func<Func<string, double>, double>> Formulas = new(StringComparer.Ordinal)
    {
        ["bounceRate"] = m => m("sessions") == 0 ? 0 : 1 - Ratio(m("engagedSessions"), m("sessions")),
        ["engagementRate"] = m => Ratio(m("engagedSessions"), m("sessions")),
        ["averageSessionDuration"] = m => Ratio(m("userEngagementDuration"), m("sessions")),
        ["averageEngagementTimePerSession"] = m => Ratio(m("userEngagementDuration"), m("sessions")),
        ["averageEngagementTime"] = m => Ratio(m("userEngagementDuration"), m("activeUsers")),
        ["userEngagementDurationPerUser"] = m => Ratio(m("userEngagementDuration"), m("activeUsers")),
        ["sessionKeyEventRate"] = m => Math.Min(1, Ratio(m("keyEvents"), m("sessions"))),
        ["userKeyEventRate"] = m => Math.Min(1, Ratio(m("keyEvents"), m("activeUsers"))),
        ["screenPageViewsPerSession"] = m => Ratio(m("screenPageViews"), m("sessions")),
        ["screenPageViewsPerUser"] = m => Ratio(m("screenPageViews"), m("activeUsers")),
        ["eventCountPerUser"] = m => Ratio(m("eventCount"), m("activeUsers")),
        ["eventsPerSession"] = m => Ratio(m("eventCount"), m("sessions")),
        ["sessionsPerUser"] = m => Ratio(m("sessions"), m("activeUsers")),
        ["engagedSessionsPerUser"] = m => Ratio(m("engagedSessions"), m("activeUsers")),
        ["advertiserAdCostPerKeyEvent"] = m => Ratio(m("advertiserAdCost"), m("keyEvents")),
        ["averagePurchaseRevenue"] = m => Ratio(m("purchaseRevenue"), m("transactions")),
        ["averageRevenuePerUser"] = m => Ratio(m("totalRevenue"), m("activeUsers")),
    };

    /// <summary>User counts the data file may leave out: they fall back to activeUsers.</summary>
    private static readonly Dictionary<string, string> Fallbacks = new(StringComparer.Ordinal)
    {
        ["totalUsers"] = "activeUsers",
        ["active1DayUsers"] = "activeUsers",
        ["active7DayUsers"] = "activeUsers",
        ["active28DayUsers"] = "activeUsers",
        ["totalRevenue"] = "purchaseRevenue",
    };

    public static double Compute(string name, IReadOnlyDictionary<string, double> sums)
    {
        if (Formulas.TryGetValue(name, out var formula))
        {
            return formula(n => Compute(n, sums));
        }

        if (sums.TryGetValue(name, out var sum))
        {
            return sum;
        }

        // An unknown name reads 0 here, instead of the InvalidArgument error that the real API
        // gives for a metric it does not define.
        return Fallbacks.TryGetValue(name, out var fallback) ? Compute(fallback, sums) : 0;
    }

    public static double Evaluate(string expression, IReadOnlyDictionary<string, double> sums) =>
        new ExpressionParser(expression, name => Compute(name, sums)).Parse();

    /// <summary>
    /// The type is guessed from the name here, while the real API reports each metric's type from
    /// that metric's own definition.
    /// </summary>
    public static MetricType TypeOf(string name) =>
        name.Contains("Revenue", StringComparison.Ordinal) || name.StartsWith("advertiserAdCost", StringComparison.Ordinal) ? MetricType.TypeCurrency
        : name.Contains("Duration", StringComparison.Ordinal) || name.StartsWith("averageEngagementTime", StringComparison.Ordinal) ? MetricType.TypeSeconds
        : Formulas.ContainsKey(name) || name == "expression" ? MetricType.TypeFloat
        : MetricType.TypeInteger;

    /// <summary>Integers as whole numbers, everything else in invariant round-trip form.</summary>
    public static string Format(string name, double value) =>
        TypeOf(name) == MetricType.TypeInteger && value == Math.Round(value)
            ? ((long)value).ToString(CultureInfo.InvariantCulture)
            : value.ToString("R", CultureInfo.InvariantCulture);

    private static double Ratio(double numerator, double denominator) => denominator == 0 ? 0 : numerator / denominator;

    /// <summary>+ - * / and parentheses over numbers and metric names; division by zero gives 0.</summary>
    private sealed class ExpressionParser(string text, Func<string, double> metric)
    {
        private int _position;

        public double Parse()
        {
            var value = Sum();
            Skip();
            if (_position != text.Length)
            {
                throw new Grpc.Core.RpcException(new Grpc.Core.Status(Grpc.Core.StatusCode.InvalidArgument, $"Invalid metric expression \"{text}\"."));
            }

            return value;
        }

        private double Sum()
        {
            var value = Product();
            while (Peek() is '+' or '-')
            {
                var op = text[_position++];
                var right = Product();
                value = op == '+' ? value + right : value - right;
            }

            return value;
        }

        private double Product()
        {
            var value = Factor();
            while (Peek() is '*' or '/')
            {
                var op = text[_position++];
                var right = Factor();
                value = op == '*' ? value * right : Ratio(value, right);
            }

            return value;
        }

        private double Factor()
        {
            var c = Peek();
            if (c == '(')
            {
                _position++;
                var value = Sum();
                if (Peek() != ')') throw Invalid();
                _position++;
                return value;
            }

            if (c == '-')
            {
                _position++;
                return -Factor();
            }

            var start = _position;
            while (_position < text.Length && (char.IsLetterOrDigit(text[_position]) || text[_position] is '.' or '_' or ':'))
            {
                _position++;
            }

            var token = text[start.._position];
            if (token.Length == 0) throw Invalid();
            return double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : metric(token);
        }

        private char Peek()
        {
            Skip();
            return _position < text.Length ? text[_position] : '\0';
        }

        private void Skip()
        {
            while (_position < text.Length && char.IsWhiteSpace(text[_position])) _position++;
        }

        private Exception Invalid() =>
            new Grpc.Core.RpcException(new Grpc.Core.Status(Grpc.Core.StatusCode.InvalidArgument, $"Invalid metric expression \"{text}\"."));
    }
}

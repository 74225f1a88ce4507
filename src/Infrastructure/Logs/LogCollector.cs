/*
 * Collects log text and per-category error counts over a job's run. The builder methods return the
 * same instance so calls can be chained. GetLog returns everything appended so far without
 * clearing it.
 */
using System.Collections.Generic;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Logs;

internal class LogCollector : ILogCollector
{
    public Dictionary<string, int> CategoryErrorCount { get; set; } = new();
    private readonly StringBuilder _sb = new StringBuilder();

    public ILogCollector Append(string message)
    {
        _sb.Append(message);

        return this;
    }

    public ILogCollector AppendLine(string message)
    {
        _sb.AppendLine(message);

        return this;
    }

    public string GetLog()
    {
        return _sb.ToString();
    }

    public ILogCollector IncreaseErrorCount(string category)
    {
        // The first call for a category stores 1 and the next call makes it 2. Keys are
        // case-sensitive, and a null category throws.
        if (CategoryErrorCount.ContainsKey(category))
        {
            CategoryErrorCount[category]++;
        }
        else
        {
            CategoryErrorCount.Add(category, 1);
        }

        return this;
    }
}

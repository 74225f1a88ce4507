/*
 * Collects log text and per-category error counts; Append, AppendLine and IncreaseErrorCount
 * return the collector so calls can chain.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Logs;

public interface ILogCollector
{
    ILogCollector Append(string message);
    ILogCollector AppendLine(string message);
    string GetLog();
    Dictionary<string, int> CategoryErrorCount { get; set; }
    ILogCollector IncreaseErrorCount(string category);
}
